/*
 * Recurrence period that Json.NET writes as its name, such as "Weekly", not as a number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Selnevel.BRIDEMEX.MC.Node
{
	[JsonConverter(typeof(StringEnumConverter))]
	public enum Frequency
	{
		Daily,
		Weekly,
		Monthly,
		Yearly
	}
}
