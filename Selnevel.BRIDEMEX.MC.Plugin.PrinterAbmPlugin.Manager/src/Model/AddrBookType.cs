/*
 * Two address book kinds, Normal as 0 and OneTouch as 1.
 */
namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model
{
    public enum AddrBookType
    {
        Normal = 0,
        OneTouch = 1
    }
}
