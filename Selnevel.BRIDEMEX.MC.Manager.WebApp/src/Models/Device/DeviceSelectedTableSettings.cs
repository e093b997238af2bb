/*
 * Inherits the device table settings unchanged, except that the preference name is overridden to
 * return "DeviceWithAlertDescription".
 */
namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Device
{
   public class DeviceSelectedTableSettings: DeviceTableSettings
   {
      public override string PreferenceName
      {
         get { return "DeviceWithAlertDescription"; }
      }

      public DeviceSelectedTableSettings(string Language)
         : base(Language)
      {
      }
   }
}
