/*
 * Declares a lighter column layout for device group trees, with name, group id and type, where the
 * name column queries DeviceGroupEntity.Name.
 */
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.LocalConfig;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.DBModel;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.DeviceGroup
{
    public class DeviceTreeGroupsTableSettings : TableSettings<DeviceGroupNodeTree, DeviceGroupEntity>
    {
        public DeviceTreeGroupsTableSettings(string Language) : base(Language, "base")
        {
            // Only the columns are set here, and this constructor registers no DataFrom. Unlike
            // DeviceTreeGroupTableSettings, it has no "treeBtn" column and no last-modified
            // column.
            Table(
                Column(DeviceGroupNodeTree => DeviceGroupNodeTree.Name, X("device.group.name"), false, true, null, "name", Query(DeviceGroupEntity => DeviceGroupEntity.Name)),
                Column(DeviceGroupNodeTree => DeviceGroupNodeTree.Group.GroupId, X("device.group.groupId"), false, true, null, "groupId"),
                Column(DeviceGroupNodeTree => DeviceGroupNodeTree.Group.Type, X("device.group.type"), false, true, null, "type")
            );
        }
    }
}
