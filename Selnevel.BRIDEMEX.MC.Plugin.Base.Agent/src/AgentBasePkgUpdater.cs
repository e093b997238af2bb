/*
 * Registers the "base-agent" package updater, whose chain of version steps runs from 4.0.0 to
 * 4.1.4. Only the 4.0.0 to 4.0.1 step does any work: it forces the CachePublicFilesEnabled app
 * setting to "On" in the executable's configuration file. Every later step is an empty action. The
 * Init action runs the same 4.0.0 to 4.0.1 step directly.
 */
using System;
using System.Configuration;
using NLog;
using Selnevel.BRIDEMEX.MC.Commons.Packages;

namespace Selnevel.BRIDEMEX.MC.Plugin.Base.Agent
{
    public class AgentBasePkgUpdater : IPkgUpdater
    {

        #region IPkgUpdater Members

        private const string CachePublicFilesEnabled = "CachePublicFilesEnabled";

        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        public string PkgName { get { return "base-agent"; } }

        public UpdateDef[] Updates { get { return s_updates; } }

        public Action Init { get { return Initialize; } }

        #endregion

        /// <summary>
        /// Each entry maps a from-version to a to-version, and each to-version is the next entry's
        /// from-version, so the entries form one unbroken chain.
        /// </summary>
        private static UpdateDef[] s_updates = new UpdateDef[] 
        {
            new UpdateDef("4.0.0", "4.0.1", From_4_0_0_To_4_0_1),
            new UpdateDef("4.0.1", "4.1.0", () => { }),
            new UpdateDef("4.1.0", "4.1.1", () => { }),
            new UpdateDef("4.1.1", "4.1.2", () => { }),
            new UpdateDef("4.1.2", "4.1.3", () => { }),
            new UpdateDef("4.1.3", "4.1.4", () => { })
        };


        private static void From_4_0_0_To_4_0_1()
        {
            s_logger.Info("enter");
            var configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // The current value is read from the loaded AppSettings, but changes go to the opened
            // configuration object; RefreshSection at the end makes later AppSettings reads see
            // the saved value.
            var value = ConfigurationManager.AppSettings.Get(CachePublicFilesEnabled);
            if (value == null)
            {
                configuration.AppSettings.Settings.Add(CachePublicFilesEnabled, "On");
            }
            else if(!value.Equals("on", StringComparison.InvariantCultureIgnoreCase))
            {
                configuration.AppSettings.Settings[CachePublicFilesEnabled].Value = "On";
            }
            else
            {
                // The value is already "on" in some casing, such as "ON", so the file is not
                // saved.
                return;
            }
            configuration.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
        }

        /// <summary>
        /// Running the step again is harmless, because an existing "on" value returns early without
        /// saving.
        /// </summary>
        private static void Initialize()
        {
            From_4_0_0_To_4_0_1();
        }
    }
}
