/*
 * Two alert summary enums that Json.NET writes by member name; each member's name lists a larger
 * set of conditions than the one before it.
 */
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Node.Model
{
	[JsonConverter(typeof(StringEnumConverter))]
	public enum StatusSummaryType : int
	{
		ServiceCall,
		ServiceCallOrError,
		ServiceCallOrErrorOrWarning
	}

	[JsonConverter(typeof(StringEnumConverter))]
	public enum PowerSummaryType : int
	{
		NoResponse,
		NoResponseOrDown
	}
}
