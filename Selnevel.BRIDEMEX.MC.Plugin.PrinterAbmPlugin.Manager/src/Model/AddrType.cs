/*
 * Four address kinds with explicit values from Email 0 to IFax 3.
 */
namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model
{
    public enum AddrType
    {
        Email = 0,
        Fax = 1,
        File = 2,
        IFax = 3
    }
}
