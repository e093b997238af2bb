/*
 * Analyzer for Nexus device files. It does not use the JSON catalog for its command ID but derives
 * it from two fixed name lists. target_groups under dcm_settings is split on commas; if it
 * contains every name in CommandStrList_Nexus the ID gets 0x1, and each address_book_settings
 * entry adds 0x40. GetNexusTargetCommands reads the same list and reports the same two decisions
 * as DCMCommandIds names.
 */
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.SecurityPolicy;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmXmlData
{
    /// <summary>
    /// Nexusの場合の解析クラス
    /// </summary>
    public class DcmXmlDataAnalyzerNexus : DcmXmlDataAnalyzerBase
    {
        public const string PLATFORM = "Nexus";

        /// <summary>
        /// Only the member names are used, through ToString, to build the strings compared against
        /// target_groups.
        /// </summary>
        private enum DCMCommandNexus
        {
            dcm_settings = 0,
            address_book_settings,
            app_common_settings,
            box_settings,
            copy_settings,
            department_id_settings,
            device_settings,
            other_settings,
            printer_settings,
            report_settings,
            service_settings,
            ui_backup_settings,
            user_authentication_settings
        }

        private readonly string NEXUS_TARGET_GROUPS_XPATH = "/*[local-name()='device_configuration']/*[local-name()='dcm_settings']/*[local-name()='target_groups']";

        /// <summary>
        /// address_book_settings is the only name with a value of its own, 0x40.
        /// </summary>
        private readonly Dictionary<string, long> DcmCommandList_Nexus = new Dictionary<string, long>
        {
            { DCMCommandNexus.address_book_settings.ToString(), 0x40 }
        };

        /// <summary>
        /// All eleven names must appear in target_groups for the registration bit; if any one is
        /// missing, the bit is not set.
        /// </summary>
        private readonly List<string> CommandStrList_Nexus = new List<string>
        {
            DCMCommandNexus.app_common_settings.ToString(),
            DCMCommandNexus.box_settings.ToString(),
            DCMCommandNexus.copy_settings.ToString(),
            DCMCommandNexus.department_id_settings.ToString(),
            DCMCommandNexus.device_settings.ToString(),
            DCMCommandNexus.other_settings.ToString(),
            DCMCommandNexus.printer_settings.ToString(),
            DCMCommandNexus.report_settings.ToString(),
            DCMCommandNexus.service_settings.ToString(),
            DCMCommandNexus.ui_backup_settings.ToString(),
            DCMCommandNexus.user_authentication_settings.ToString()
        };

        public DcmXmlDataAnalyzerNexus(XmlDocument dcmData, bool needSetDataPlatform) : base(dcmData, needSetDataPlatform) { }

        public override string Platform
        {
            get
            {
                return PLATFORM;
            }
        }

        public List<string> GetNexusTargetCommands()
        {
            List<string> commands = new List<string>();
            // SelectSingleNode returns null when target_groups is absent, which makes InnerText
            // throw NullReferenceException. Split does not trim, so a name with surrounding spaces
            // does not match.
            var targetToRegistration = this.DcmData.SelectSingleNode(NEXUS_TARGET_GROUPS_XPATH).InnerText.Split(SEPARATECHAR);
            //Registrationの対象かを判定
            if (!CommandStrList_Nexus.Except(targetToRegistration).Any())
            {
                // Added only when Except leaves no required name unmatched; extra names in the
                // file do not matter.
                commands.Add(DCMCommandIds.settings_registration_settings.ToString());
            }

            //Address Bookの対象かを判定
            if (targetToRegistration.Contains(DCMCommandIds.address_book_settings.ToString()))
            {
                commands.Add(DCMCommandIds.address_book_settings.ToString());
            }

            return commands;
        }

        protected override bool AnalyzeTargetGroups(XmlDocument dcmData)
        {
            bool ret = true;

            XmlNodeList dcmSettingsList = dcmData.GetElementsByTagName(TAGDCMSETTINGS);
            if (dcmSettingsList.Count == 1)
            {
                foreach (XmlNode node in dcmSettingsList[0].ChildNodes)
                {
                    if (String.Compare(node.Name, TAGTARGETGROUPS) == 0)
                    {
                        // Only the first target_groups child is used. If there is none, CommandId
                        // keeps its earlier value, which is 0 on a new analyzer.
                        CommandId = ConvertCommnadListToCommnadID(node.InnerText.Split(SEPARATECHAR));
                        break;
                    }
                }

                // 0 means neither the full registration set nor address_book_settings was listed.
                if (CommandId == 0)
                {
                    ret = false;
                }
            }
            else
            {
                ret = false;
            }

            return ret;
        }

        protected override long ConvertCommnadListToCommnadID(string[] i_commandList)
        {
            long userCommandID = 0;    // commandIDを格納

            if (i_commandList != null)
            {
                var flag = true;
                // Except leaves the required names that were not found in the list; any leftover
                // means the registration bit stays off.
                if (CommandStrList_Nexus.Except(i_commandList).Any())
                {
                    flag = false;
                }

                if (flag)
                {
                    userCommandID += 0x1;
                }

                // Each occurrence counts, so address_book_settings listed twice adds 0x80. For
                // example, all eleven required names plus one address_book_settings give 0x1 +
                // 0x40 = 0x41.
                foreach (string commandString in i_commandList)
                {
                    if (DcmCommandList_Nexus.TryGetValue(commandString, out var x))
                    {
                        userCommandID += x;
                    }
                }
            }
            return userCommandID;
        }
    }
}
