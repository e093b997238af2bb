using System;
using System.Xml;
using System.Xml.Serialization;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmXmlData
{
    /// <summary>
    /// Checks a security-policy dcm.xml against the structure of a settings class: the root element
    /// and namespace it declares, and the elements and values its serializer reads.
    /// </summary>
    public static class DcmSecurityPolicyDataValidator
    {
        public static bool ValidateXmlFile<T>(string i_path) where T : DcmRoot
        {
            try
            {
                using (var reader = XmlReader.Create(i_path))
                {
                    var serializer = new XmlSerializer(typeof(T), DcmRoot.ns);
                    if (!serializer.CanDeserialize(reader))
                    {
                        return false;
                    }
                    serializer.Deserialize(reader);
                    return true;
                }
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is XmlException)
            {
                return false;
            }
        }
    }
}
