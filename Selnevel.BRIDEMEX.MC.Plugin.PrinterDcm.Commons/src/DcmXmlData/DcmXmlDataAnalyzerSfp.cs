/*
 * Analyzer for SFP device files, whose target_groups sits inside an sfp element under dcm_settings
 * rather than directly under it. The names found there become CommandId through the base
 * conversion, using the "SFP" table of the command config.
 */
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.SecurityPolicy;
using System;
using System.Xml;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmXmlData
{
    /// <summary>
    /// SFPの場合の解析クラス
    /// </summary>
    public class DcmXmlDataAnalyzerSfp : DcmXmlDataAnalyzerBase
    {
        public const string PLATFORM = "SFP";

        public DcmXmlDataAnalyzerSfp(XmlDocument dcmData, bool needSetDataPlatform) : base(dcmData, needSetDataPlatform) { }

        public override string Platform
        {
            get
            {
                return PLATFORM;
            }
        }

        protected override bool AnalyzeTargetGroups(XmlDocument dcmData)
        {
            bool ret = true;

            XmlNodeList dcmSettingsList = dcmData.GetElementsByTagName(TAGDCMSETTINGS);
            if (dcmSettingsList.Count == 1)
            {
                foreach (XmlNode node in dcmSettingsList[0].ChildNodes)
                {
                    // break only ends the inner loop, so if dcm_settings held several sfp
                    // children, the last one with target_groups would set CommandId. GetDeviceType
                    // only routes files with exactly one sfp element here.
                    if (String.Compare(node.Name, TAG_SFP) == 0)
                    {
                        foreach (XmlNode childNode in node)
                        {
                            if (String.Compare(childNode.Name, TAGTARGETGROUPS) == 0)
                            {
                                CommandId = ConvertCommnadListToCommnadID(childNode.InnerText.Split(SEPARATECHAR));
                                break;
                            }
                        }
                    }
                }

                // Also 0 when no sfp or target_groups element exists, because CommandId is then
                // never assigned.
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
    }
}
