/*
 * Contract that turns one string into another, given optional parameters.
 */
namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA.Libraries
{
	public interface IValueConverter
	{
        string Convert(string value, params object[] converterParameters);
	}
}
