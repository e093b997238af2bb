/*
 * Analyzer for XPT device files. It reads target_groups directly under dcm_settings and converts
 * it to CommandId through the base conversion, using the "XPT" table of the command config. Before
 * conversion, GetCommands drops meap_user_setting_information_settings whenever a personalize
 * entry is also listed.
 */
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmXmlData
{
    /// <summary>
    /// xptの場合の解析クラス 
    /// </summary>
    public class DcmXmlDataAnalyzerXpt : DcmXmlDataAnalyzerBase
    {
        public const string PLATFORM = "XPT";
        public DcmXmlDataAnalyzerXpt(XmlDocument dcmData, bool needSetDataPlatform) : base(dcmData, needSetDataPlatform) { }

        public override string Platform
        {
            get
            {
                return PLATFORM;
            }
        }

        protected override bool AnalyzeTargetGroups(XmlDocument dcmData)
        {
            var retVal = true;

            var dcmSettingsList = dcmData.GetElementsByTagName(TAGDCMSETTINGS);
            if (dcmSettingsList.Count == 1)
            {
                foreach (XmlNode node in dcmSettingsList[0].ChildNodes)
                {
                    if (String.Compare(node.Name, TAGTARGETGROUPS) == 0)
                    {
                        // ToArray runs the lazy GetCommands sequence to completion before the
                        // conversion.
                        CommandId = ConvertCommnadListToCommnadID(GetCommands(node.InnerText.Split(SEPARATECHAR)).ToArray());
                        break;
                    }
                }

                if (CommandId == 0)
                {
                    retVal = false;
                }
            }
            else
            {
                retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// Yields the list in order, skipping meap_user_setting_information_settings when
        /// common_personalize_settings or personalize_settings appears anywhere in it. For example,
        /// personalize_settings,meap_user_setting_information_settings,x yields
        /// personalize_settings,x. The index only serves as a presence flag, and a null list yields
        /// nothing.
        /// </summary>
        private IEnumerable<string> GetCommands(string[] commandList)
        {
            if (commandList != null)
            {
                var personalizeIndex = Array.IndexOf(commandList, DCMCommandIds.common_personalize_settings.ToString());
                if (personalizeIndex < 0)
                {
                    personalizeIndex = Array.IndexOf(commandList, DCMCommandIds.personalize_settings.ToString());
                }

                foreach (var command in commandList)
                {
                    if (personalizeIndex >= 0)
                    {
                        if (command.Equals(DCMCommandIds.meap_user_setting_information_settings.ToString()))
                        {
                            continue;
                        }
                    }

                    yield return command;
                }
            }
        }
    }
}
