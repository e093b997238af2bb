/*
 * Picks the data source for alert-description device tables by constructor. The language-only
 * constructor builds it from a null UserRegionDto. The group-id constructor runs that one first,
 * then builds again from the group id.
 */
using System;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Device.Base;
using Selnevel.BRIDEMEX.MC.Node.Model;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Device
{
   public class DeviceWithAlertDescriptionTableSettings : DeviceWithAlertDescriptionTableSettingsBase
   {
      public DeviceWithAlertDescriptionTableSettings(string Language, Guid groupId) : this(Language)
      {
         BuildDataSource(groupId);
      }

      /// <param name="Language">The language used to get the header text</param>
      public DeviceWithAlertDescriptionTableSettings(string Language) : base(Language)
      {
         // The cast selects the UserRegionDto overload for a null argument.
         BuildDataSource(null as UserRegionDto);
      }
   }
}
