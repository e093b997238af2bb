/*
 * Four file kinds with explicit values 0 to 3, fixing their numbers.
 */
namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model

{
    public enum AddrBookFileType
    {
        Excel = 0,
        Customcsv = 1,
        Devicecsv = 2,
        Abk = 3
    }
}
