using System;
using System.Xml;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmXmlData
{
    /// <summary>
    /// NCAの場合の解析クラス
    /// </summary>
    public class DcmXmlDataAnalyzerNca : DcmXmlDataAnalyzerBase
    {
        public const string PLATFORM = "NCA";

        public DcmXmlDataAnalyzerNca(XmlDocument dcmData, bool needSetDataPlatform) : base(dcmData, needSetDataPlatform) { }

        public override string Platform
        {
            get
            {
                return PLATFORM;
            }
        }

        /// <summary>
        /// Like SFP, but target_groups is read from inside the compact element of the one
        /// dcm_settings element.
        /// </summary>
        protected override bool AnalyzeTargetGroups(XmlDocument dcmData)
        {
            XmlNodeList dcmSettingsList = dcmData.GetElementsByTagName(TAGDCMSETTINGS);
            if (dcmSettingsList.Count != 1)
            {
                return false;
            }
            foreach (XmlNode node in dcmSettingsList[0].ChildNodes)
            {
                if (String.Compare(node.Name, TAG_COMPACT) == 0)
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
            return CommandId != 0;
        }
    }
}
