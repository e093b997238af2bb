using System.Linq;
using System.Xml;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmData.Decrypt;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmXmlData;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.SecurityPolicy;
using Xunit;

namespace Common.Tests
{
    public class DcmXmlTests
    {
        [Fact]
        public void AnalyzerReadsNexusTargetGroupsAndDeviceSpecId()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<device_configuration><dcm_settings>" +
                "<device_id size=\"19\" type=\"binary\">X'B1C3FD9BF3734FFD853C9C115291E006010000'</device_id>" +
                "<target_groups>app_common_settings,box_settings,copy_settings,department_id_settings,device_settings,other_settings," +
                "printer_settings,report_settings,service_settings,ui_backup_settings,user_authentication_settings,address_book_settings</target_groups>" +
                "</dcm_settings></device_configuration>");

            var analyzer = DcmXmlDataAnalyzerBase.CreateAnalyzer(doc);

            Assert.IsType<DcmXmlDataAnalyzerNexus>(analyzer);
            Assert.Equal(DevicePlatform.NEXUS, analyzer.DcmDataFormat);
            Assert.True(analyzer.AnalyseDCMFile());
            Assert.Equal(0x41, analyzer.FileCommandIDs);
            Assert.Equal("b1c3fd9b-f373-4ffd-853c-9c115291e006-0100", analyzer.GetDeviceSpecId());

            // An analyzer made later for another platform's file leaves this one's platform as it was.
            var nca = new XmlDocument();
            nca.LoadXml("<device_configuration><compact/></device_configuration>");
            Assert.IsType<DcmXmlDataAnalyzerNca>(DcmXmlDataAnalyzerBase.CreateAnalyzer(nca));
            Assert.Equal(DevicePlatform.NEXUS, analyzer.DcmDataFormat);
        }

        [Fact]
        public void CryptableElementsRoundTripThroughSerializerAndDecrypt()
        {
            var dicts = new SecurityPolicyDictionaries();
            dicts.Strs["SecurityPolicySettings.Policy.MajorVersion"] = "01";
            dicts.Strs["SecurityPolicySettings.Policy.MinorVersion"] = "00";
            dicts.Nums["SecurityPolicySettings.Authentication.LockoutSettings.Forced.Lockout.RetryTimes"] = 5;
            var policy = SecurityPolicySettingsFactory.CreateSecurityPolicyInstance(dicts);
            var settings = (DcmSecurityPolicySettingsV1)SecurityPolicySettingsFactory.CreateDcmSecurityPolicyInstance(policy);
            var serializer = new DcmSettingsV1XPTSerializer { securityPolicySettings = settings.SecurityPolicySettings };
            serializer.dcmSettings.Password.XmlValue = "s3cret";

            var xml = serializer.Serialize("s3cret");
            var read = DcmRoot.Deserialize<DcmSettingsV1XPT>(xml, "s3cret");
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            var analyzer = DcmXmlDataAnalyzerBase.CreateAnalyzer(doc);
            var dcmXml = new DcmXml("s3cret");

            Assert.DoesNotContain("s3cret", xml);
            Assert.Equal("s3cret", read.dcmSettings.Password.XmlValue);
            Assert.Equal(5, read.ToSecurityPolicy().GetNum(1));
            Assert.Equal("01.00", read.ToSecurityPolicy().Version);
            Assert.True(analyzer.CheckPassword("s3cret"));
            Assert.False(analyzer.CheckPassword("wrong"));
            Assert.Equal(DcmXml.Result.Success, dcmXml.DecryptDcmXmlString(xml));
            Assert.Equal("5", dcmXml.GetAllElements().Single(e => e.Path.EndsWith(".retry_times")).Value);
        }
    }
}
