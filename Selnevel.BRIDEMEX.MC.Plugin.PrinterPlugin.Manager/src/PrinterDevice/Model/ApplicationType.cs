/*
 * Two application kinds: ordinary applications and login applications.
 */
namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.PrinterDevice.Model
{
    public enum ApplicationType
    {
        Application,
        LoginApplication
    }
}
