using System.ServiceModel;
using Selnevel.BRIDEMEX.MC.LocalConfig;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.ManagerCore.Model;
using Selnevel.BRIDEMEX.MC.ManagerCore.Provider;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Plugin
{
    /// <summary>
    /// Table of installed plugins; the row type is PluginUI, so column keys match its JSON names.
    /// </summary>
    public class PluginTableSettings : TableSettings<PluginUI>
    {
        /// <summary>
        /// The titles come from the "base" resource, as the other Manager.WebApp tables'.
        /// </summary>
        public PluginTableSettings(string Language) : base(Language, "base" )
        {
            // The last column has an empty title and is only a row flag; its key matches the
            // "uninstallable" JSON name.
            Table(
                Column<string>(PluginUI => PluginUI.DisplayName, X("plugin.displayName"), sortable: true, filterable: true, Id: "displayName"),
                Column<string>(PluginUI => PluginUI.Version, X("plugin.version"),searchable:false, filterable: true),
                Column<bool>(PluginUI => PluginUI.UnInstallable,"", false, true, Id:"uninstallable" )
            );
        }

    }
    // PluginUI (the row type) is in PluginUI.cs, with PluginsController.
}
