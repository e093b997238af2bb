/*
 * Defines two data link levels with fixed values: device spec ID as 0 and device platform as 1.
 */
namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model
{
    public enum DscDataLinkLevel
    {
        DeviceSpecId = 0,
        DevicePlatform = 1
    }
}
