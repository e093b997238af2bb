/*
 * Compares a device's live configuration export against a stored master and can push the master
 * back when they differ. Execute runs Monitor for each request in turn. Monitor downloads the
 * device's DCM file, decrypts it and extracts dcm.xml, then checks each master element against the
 * matching device node. Timezone and IP filter paths use their own equality rules, and some paths
 * are ignored. m_nowMonitoring holds the request in progress so the base-class overrides return
 * that request's category, password and commands. Results build up in m_results and are posted as
 * RUNNING progress; if anything was revised, the device is then rebooted or dynamically updated.
 */
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Agent.Commons;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Agent.DcmDataDistribute;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmData.Decrypt;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmXmlData;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.DscMonitor;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.DTO.MA;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Timers;
using System.Web.Services.Protocols;
using System.Xml;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Agent.DscMonitor
{
    public class DscMonitorSubTask : DcmSubTaskBase<DscMonitorSubtaskRequestDto>
    {
        /// <summary>
        /// Polling period handed to DeviceRebootConfirmer.Confirm together with
        /// RebootConfirmTimeout after a successful reboot command.
        /// </summary>
        private readonly int RebootConfirmPeriod = 30000;
        private readonly int RebootConfirmTimeout = 600000;
        /// <summary>
        /// Per-request results, in request order. CreateResult serialises this collection, and
        /// RebootDevice may later change the status of entries already in it.
        /// </summary>
        private readonly ICollection<DscMonitorResult> m_results = new List<DscMonitorResult>();
        /// <summary>
        /// SettingsReflectionStatus from each successful upload; Execute uses the highest one to
        /// choose between dynamic update and reboot.
        /// </summary>
        private readonly ICollection<ushort> m_settingsReflectionStatuses = new List<ushort>();

        /// <summary>
        /// The request Monitor is currently handling; it stays null until the first request starts
        /// and then keeps the last request.
        /// </summary>
        private DscMonitorRequest m_nowMonitoring;

        protected override CommSettingsDTO GetCommSettings()
        {
            return ((DscMonitorTask)TaskBase).CommSettings;
        }

        protected override DevicePlatform GetDevicePlatform()
        {
            return Content.DevicePlatform;
        }

        /// <summary>
        /// Gives 0 before any request has started.
        /// </summary>
        protected override long GetCommandCategory()
        {
            return m_nowMonitoring?.CommandCategory ?? 0;
        }

        protected override string GetPassword()
        {
            return m_nowMonitoring?.GetPass();
        }

        /// <summary>
        /// Looks up the master for the current request; Monitor checks that this master exists
        /// before it downloads or logs these commands.
        /// </summary>
        protected override List<string> GetTargetCommands()
        {
            return m_nowMonitoring != null ? GetMaster(m_nowMonitoring.DcmId).Commands.ToList() : new List<string>();
        }

        /// <summary>
        /// Posts the serialised Content and a snapshot of CreateResult with RUNNING status. sender
        /// and e are not read, so Execute calls it with nulls.
        /// </summary>
        protected override void SendResults(object sender, ElapsedEventArgs e)
        {
            RouterAPIFacade.PostSubtaskResult("DscMonitor",
                Guid.Parse(DcmSubtask.TaskId),
                Guid.Parse(DcmSubtask.Target),
                Newtonsoft.Json.JsonConvert.SerializeObject(Content),
                Selnevel.BRIDEMEX.MC.DTO.MA.SubtaskInstanceDTO.TaskStatus.RUNNING,
                Newtonsoft.Json.JsonConvert.SerializeObject(CreateResult()),
                IsDirect);
        }

        protected override SubtaskResult Execute()
        {
            // First post, sent while m_results is still empty.
            SendResults(null, null);
            // Requests run one after another; each Monitor call replaces m_nowMonitoring before it
            // contacts the device.
            Content.Requests.ToList().ForEach(req => m_results.Add(Monitor(req)));
            if (NeedReboot())
            {
                SendResults(null, null);
                // The highest recorded status wins: with statuses 2 and 3, the value 3 is passed
                // and a full reboot follows.
                RebootDevice(m_settingsReflectionStatuses.Any() ? m_settingsReflectionStatuses.Max() : (ushort)3);
            }

            return CreateResult();
        }

        /// <summary>
        /// Builds one result that starts as NoDifference with no diffs. Early returns for a missing
        /// master or an empty download keep that default, apart from NotFound, and skip the
        /// progress post at the end.
        /// </summary>
        private DscMonitorResult Monitor(DscMonitorRequest request)
        {
            var pass = request.GetPass();
            var result = new DscMonitorResult
            {
                DcmId = request.DcmId,
                Filename = request.Filename,
                DeviceSpecId = request.DeviceSpecId,
                Status = DscMonitorLogStatus.NoDifference,
                Diffs = Array.Empty<DscMonitorDiff>()
            };
            // Must be set before DownloadDcmFile so the base class downloads with this request's
            // category, password and commands.
            m_nowMonitoring = request;

            var master = GetMaster(request.DcmId);
            // An unknown DcmId gives NotFound without contacting the device.
            if (master == null)
            {
                result.Status = DscMonitorLogStatus.NotFound;
                return result;
            }

            try
            {
                var dcmData = DownloadDcmFile();
                s_logger.Debug("download dcm from the device success?: {0}", dcmData != null);
                // Item1 is the downloaded file's path; an empty path or an empty Item2 counts as
                // "no difference", not as an error.
                if (string.IsNullOrEmpty(dcmData.Item1) || dcmData.Item2.Count == 0)
                {
                    s_logger.Info("device does not have all categories: {0}", string.Join(",", GetTargetCommands().ToArray()));
                    return result;
                }

                string xmlData;
                try
                {
                    // The file is decrypted with the request's password when it is encrypted, and
                    // dcm.xml is extracted from the resulting archive stream.
                    using (var filestream = File.OpenRead(dcmData.Item1))
                    using (var stream = DcmDataProcessor.DecryptIfCrypted(filestream, pass))
                    {
                        s_logger.Debug("dcm file to stream success?: {0}", stream != null);
                        xmlData = TgzFile.ExtractDcmXmlFile(stream);
                    }
                }
                finally
                {
                    // Deletes the whole directory holding the download, even when decryption or
                    // extraction throws.
                    Directory.Delete(Path.GetDirectoryName(dcmData.Item1), true);
                }

                var dcmXml = new DcmXml(pass);
                // The extracted XML is decrypted again with the same password; a failure raises
                // FileFormatException, which HandleException maps to UnknownError.
                if (dcmXml.DecryptDcmXmlString(xmlData) != DcmXml.Result.Success)
                {
                    s_logger.Warn("dcm.xml decrypt error.");
                    throw new FileFormatException("dcm.xml decrypt error.");
                }

                s_logger.Debug("check diffs between master and device data.");
                var diffs = new List<DscMonitorDiff>();
                var ignorePathes = GetIgnorePathes();
                // Only master elements count. Device nodes missing from the export, configured
                // ignore paths and values AreSameValues accepts are all skipped.
                foreach (var elem in master.XmlElements)
                {
                    var actual = dcmXml.GetSingleNode(elem.Path);
                    if (actual == null)
                    {
                        continue;
                    }

                    if (ignorePathes.Contains(elem.Path))
                    {
                        continue;
                    }

                    if (AreSameValues(elem.Path, actual.InnerText, elem.Value))
                    {
                        continue;
                    }

                    diffs.Add(CreateDscMonitorDiff(elem, actual));
                }

                result.Diffs = diffs.ToArray();
                result.Status = diffs.Any() ? DscMonitorLogStatus.Differed : DscMonitorLogStatus.NoDifference;
            }
            catch (Exception e)
            {
                s_logger.Error(e, "exception while exporting dcm data from the device: {}", TargetDevice.GetAddress());
                s_logger.Debug(e.StackTrace);
                // Any failure during export replaces the status through HandleException; Diffs
                // stays empty because it is assigned only after the loop.
                result = HandleException(result, e);
            }

            // Revision runs only for differing results and only when the owning task requests it;
            // the master file bytes come from the request's FilePath.
            if (result.Status == DscMonitorLogStatus.Differed && NeedRevise())
            {
                var data = GetData(request.FilePath);
                try
                {
                    // On NEXUS the command list is derived from the file itself; other platforms
                    // pass null. If the upload throws, no reflection status is recorded and the
                    // status is not set to revised.
                    m_settingsReflectionStatuses.Add(UploadDcmFile(data,
                        DeviceModel == DevicePlatform.NEXUS
                            ? DcmDataDistributeSubTask.GetNexusTargetCommands(data)
                            : null).SettingsReflectionStatus);
                    result.Status = DscMonitorLogStatus.DifferedAndRevised;
                }
                catch (Exception e)
                {
                    s_logger.Info(e, "exception while importing dcm data to the device: {}", TargetDevice.GetAddress());
                    // An import failure overwrites Differed with the mapped error status while
                    // keeping the diffs already found.
                    result = HandleException(result, e);
                }
            }
            // Progress post after this request, whatever its outcome.
            SendResults(null, null);
            return result;
        }

        /// <summary>
        /// Maps an exception to a result status. Only SoapException, directly or as the
        /// InnerException of an AggregateException, gets a SoapMessage built from its Detail text.
        /// </summary>
        private DscMonitorResult HandleException(DscMonitorResult result, Exception e)
        {
            s_logger.Info("{0}: {1}, {2}", e.GetType().Name, e.Message, e.StackTrace);
            if (e is SoapException)
            {
                var soapEx = e as SoapException;
                result.Status = DscMonitorLogStatus.SoapException;
                result.SoapMessage = SoapExceptionHandler.GetErrorMessage(soapEx.Detail?.InnerText, "dcm");
            }
            else if (e is AggregateException && e.InnerException is SoapException)
            {
                var soapEx = e.InnerException as SoapException;
                result.Status = DscMonitorLogStatus.SoapException;
                result.SoapMessage = SoapExceptionHandler.GetErrorMessage(soapEx.Detail?.InnerText, "dcm");
            }
            else if (e is MessageSecurityException && e.InnerException is WebException)
            {
                result.Status = DscMonitorLogStatus.Forbidden;
            }
            else
            {
                // Every other exception, including the FileFormatException thrown above, is
                // UnknownError.
                result.Status = DscMonitorLogStatus.UnknownError;
            }

            return result;
        }

        /// <summary>
        /// Builds a diff from the raw master and device strings, masking encrypted values through
        /// ConvertValue.
        /// </summary>
        private static DscMonitorDiff CreateDscMonitorDiff(DcmXmlElement elem, XmlNode actual)
        {
            return new DscMonitorDiff
            {
                Path = elem.Path,
                Expected = ConvertValue(elem.Crypted, elem.Path, elem.Value, false),
                Actual = ConvertValue(elem.Crypted, elem.Path, actual.InnerText, true),
                IsRawData = true
            };
        }

        /// <summary>
        /// The raw value carries two address fields of `length` hex characters each after a
        /// 2-character prefix; for IPv4 (8), characters 2–17 must all be '0'.
        /// </summary>
        private static bool IsEmptyIpAddressFilter(string src, int length)
        {
            return src.Substring(2, length * 2).All(c => c == '0');
        }

        /// <summary>
        /// Both address fields must hold a nonzero digit, and the next 4 characters must be an
        /// empty prefix length, compared case-insensitively. IPv4 values need at least 22
        /// characters and IPv6 values 70, or Substring throws.
        /// </summary>
        private static bool IsNoPrefixLengthFilter(string src, int length)
        {
            return src.Substring(2, length).Any(c => c != '0') &&
                   src.Substring(2 + length, length).Any(c => c != '0') &&
                   EmptyPrefixLengthes.Contains(src.Substring(2 + length * 2, 4).ToLowerInvariant());
        }

        /// <summary>
        /// Two filters match when both are empty, or both lack a prefix length and share the prefix
        /// and both addresses; anything after the addresses is not compared. A false here is not
        /// final, because AreSameValues falls through to later checks.
        /// </summary>
        private static bool AreSameIpFilters(string lhv, string rhv, int length)
        {
            if (IsEmptyIpAddressFilter(lhv, length) && IsEmptyIpAddressFilter(rhv, length))
            {
                return true;
            }
            if (IsNoPrefixLengthFilter(lhv, length)
                && IsNoPrefixLengthFilter(rhv, length)
                && lhv.Substring(0, 2 + length * 2) == rhv.Substring(0, 2 + length * 2))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Two date/time values match when the 4 characters at offset 118 are equal and the parsed
        /// GMT hour offsets are equal; other fields, such as the current time, are not compared.
        /// </summary>
        private static bool AreSameTimezone(string lhv, string rhv)
        {
            if (lhv.Substring(DateAndTimeSummerTimeStart, DateAndTimeSummerTimeTake)
                != rhv.Substring(DateAndTimeSummerTimeStart, DateAndTimeSummerTimeTake))
            {
                return false;
            }

            var lhvTz = GetTimezoneOffset(lhv);
            var rhvTz = GetTimezoneOffset(rhv);

            return lhvTz == rhvTz;
        }

        /// <summary>
        /// Decodes the hex value, takes bytes 18–57, cuts the text at the first NUL and parses the
        /// signed hour group. For example, "TIMEZONE=GMT::+09:000000:000000" gives 9.
        /// </summary>
        private static int GetTimezoneOffset(string value)
        {
            var data = DcmElement.HexStringToByteArray(value).Skip(DateAndTimeTimezoneStart).Take(DateAndTimeTimezoneTake).ToArray();
            var utf8 = Encoding.UTF8.GetString(data); // will contain multiple string e.g. 'TIMEZONE=GMT::+09:000000:000000\0MACHINE_COUNTRY_CODE=xx\0<random data>'
            var termIndex = utf8.IndexOf('\0');
            if (termIndex >= 0)
            {
                utf8 = utf8.Remove(termIndex);
            }

            var match = RegExTZ.Match(utf8);
            if (!match.Success)
            {
                // When the text does not parse, the string's hash code stands in for the offset,
                // so two unparseable values usually match only if they are identical.
                return value.GetHashCode();
            }
            return int.Parse(match.Groups[1].Value);
        }

        /// <summary>
        /// Checks run in order: ignored paths are always equal, and the date/time path is decided
        /// solely by the timezone rule. An IP filter path that fails its special rule still falls
        /// back to exact string equality.
        /// </summary>
        private static bool AreSameValues(string path, string lhv, string rhv)
        {
            //ignore path
            if (IgnoreNodes.Any(re => re.IsMatch(path)))
            {
                return true;
            }
            //timezone
            if (DateAndTimeRegex.IsMatch(path))
            {
                return AreSameTimezone(lhv, rhv);
            }
            //ipv4 filter
            if (Ipv4RxFilterNodes.Any(re => re.IsMatch(path))
                && AreSameIpFilters(lhv, rhv, Ipv4FilterAddrLength))
            {
                return true;
            }
            //ipv6 filter
            if (Ipv6RxFilterNodes.Any(re => re.IsMatch(path))
                && AreSameIpFilters(lhv, rhv, Ipv6FilterAddrLength))
            {
                return true;
            }

            return lhv == rhv;
        }

        /// <summary>
        /// Paths whose values are never reported as different.
        /// </summary>
        private static readonly Regex[] IgnoreNodes = {
            new Regex(@"^faxbox_settings\.fax_box\.dmc__[0-9]{1,2}\.fax_box_name_type$", RegexOptions.Compiled),
            new Regex(@"^userbox_settings\.user_box\.dmc__[0-9]{1,2}\.user_box_name_type$", RegexOptions.Compiled),
            new Regex(@"^device_settings\.system_management\.snmp_v3\.snmp_user\.dmc__0x000[0-9]\.snmp_user_name_len$", RegexOptions.Compiled)
        };

        private static readonly Regex DateAndTimeRegex = new Regex(@"^device_settings\.timer_setup\.date_and_time$", RegexOptions.Compiled);
        /// <summary>
        /// Character offsets into the raw hex string, whereas DateAndTimeTimezoneStart and Take are
        /// byte offsets into the decoded data.
        /// </summary>
        private static readonly int DateAndTimeSummerTimeStart = 118;
        private static readonly int DateAndTimeSummerTimeTake = 4;
        private static readonly Regex[] Ipv4RxFilterNodes = {
            new Regex(@"^device_settings\.system_management\.network\.rcv_ipv4\.rcv_ipv4_addr[0-9]{1,2}$", RegexOptions.Compiled),
            new Regex(@"^device_settings\.system_management\.network\.send_ipv4\.send_ipv4_addr[0-9]{1,2}$", RegexOptions.Compiled),
            new Regex(@"^device_settings\.system_management\.network\.sub_rcv_ipv4\.sub_rcv_ipv4_addr[0-9]{1,2}$", RegexOptions.Compiled),
            new Regex(@"^device_settings\.system_management\.network\.sub_send_ipv4\.sub_send_ipv4_addr[0-9]{1,2}$", RegexOptions.Compiled)
        };

        private static readonly Regex[] Ipv6RxFilterNodes = {
            new Regex(@"^device_settings\.system_management\.network\.rcv_ipv6\.rcv_ipv6_addr[0-9]{1,2}$", RegexOptions.Compiled),
            new Regex(@"^device_settings\.system_management\.network\.send_ipv6\.send_ipv6_addr[0-9]{1,2}$", RegexOptions.Compiled)
        };

        /// <summary>
        /// Hex characters per address: 8 for a 4-byte IPv4 address and 32 for a 16-byte IPv6
        /// address.
        /// </summary>
        private const int Ipv4FilterAddrLength = 8;
        private const int Ipv6FilterAddrLength = 32;

        /// <summary>
        /// Prefix-length fields that count as "no prefix length".
        /// </summary>
        private static readonly string[] EmptyPrefixLengthes = { "0000", "ff00" };

        /// <summary>
        /// Group 1 is the signed hour offset; the two six-digit groups must be present but are not
        /// used.
        /// </summary>
        private static readonly Regex RegExTZ = new Regex(@"^TIMEZONE=GMT::((?:\+|\-)?\d+):(\d{6}):(\d{6})$", RegexOptions.Compiled);
        private static readonly int DateAndTimeTimezoneStart = 18;
        private static readonly int DateAndTimeTimezoneTake = 40;

        /// <summary>
        /// Hex text for five '*' characters.
        /// </summary>
        private static string Hex5Asterisks = @"2A2A2A2A2A";
        private static Regex LdapPathRegex = new Regex(@"^device_settings\.system_management\.ldap\.dmc__0x[0-9a-fA-F]{4}$", RegexOptions.Compiled);
        /// <summary>
        /// 28 hex characters: five masked '*' bytes followed by 18 '0' characters.
        /// </summary>
        private static string LdapPass = Hex5Asterisks + new string('0', LdapPassLength - Hex5Asterisks.Length);
        /// <summary>
        /// The password field starts this many characters after the 2-character prefix;
        /// ConvertValue keeps the first 228 characters, swaps in LdapPass and keeps everything
        /// after character 256.
        /// </summary>
        private const int LdapPassIndex = 226;
        private const int LdapPassLength = 28;
        private static Regex LdapUtf8PathRegex = new Regex(@"^device_settings\.system_management\.ldap\.dmc__0x[0-9a-fA-F]{4}_utf8$", RegexOptions.Compiled);
        private static string LdapUtf8Pass = Hex5Asterisks + new string('0', LdapUtf8PassLength - Hex5Asterisks.Length);
        private const int LdapUtf8PassIndex = 826;
        private const int LdapUtf8PassLength = 100;
        /// <summary>
        /// Matches an all-zero hex literal of the form X'000…'.
        /// </summary>
        private static Regex RegexIsZeros = new Regex(@"^X'[0]+'$", RegexOptions.Compiled);

        /// <summary>
        /// Statuses that count as success when the subtask status is worked out.
        /// </summary>
        private static DscMonitorLogStatus[] StatusOK = { DscMonitorLogStatus.NoDifference, DscMonitorLogStatus.Differed, DscMonitorLogStatus.DifferedAndRevised };

        /// <summary>
        /// Plain values pass through unchanged. Encrypted LDAP records keep everything but the
        /// password field, and other encrypted values are replaced entirely.
        /// </summary>
        private static string ConvertValue(bool crypted, string path, string val, bool actual)
        {
            if (!crypted)
            {
                return val;
            }

            if (LdapPathRegex.IsMatch(path))
            {
                // An all-zero record has no password to hide, so it is returned as is.
                return IsAllZeros(val)
                    ? val
                    : val.Substring(0, LdapPassIndex + 2) + LdapPass + val.Substring(LdapPassIndex + 2 + LdapPassLength);
            }
            if (LdapUtf8PathRegex.IsMatch(path))
            {
                return IsAllZeros(val)
                    ? val
                    : val.Substring(0, LdapUtf8PassIndex + 2) + LdapUtf8Pass + val.Substring(LdapUtf8PassIndex + 2 + LdapUtf8PassLength);
            }

            // Expected and actual get different asterisk counts so a masked diff still shows the
            // two values as different.
            return actual ? "*****" : "******";
        }

        public static bool IsAllZeros(string raw)
        {
            return RegexIsZeros.IsMatch(raw);
        }

        /// <summary>
        /// Wraps m_results itself, so each call reflects statuses changed since the previous one.
        /// </summary>
        private SubtaskResult CreateResult()
        {
            var result = new SubtaskResultDTO();
            result.AddDetail(new DscMonitorSubtaskResultDto { Results = m_results });

            return new SubtaskResult
            {
                TaskId = DcmSubtask.TaskId,
                SubtaskId = DcmSubtask.SubtaskId,
                Target = DcmSubtask.Target,
                Status = GetSubtaskResultStatus(),
                Result = result,
            };
        }

        /// <summary>
        /// No results, or only NotFound results, is Failed; results all within StatusOK are
        /// Success; anything else, such as NoDifference plus SoapException, is PartiallyFailed.
        /// </summary>
        private SubtaskResult.StatusCode GetSubtaskResultStatus()
        {
            if (!m_results.Any() || m_results.All(r => r.Status == DscMonitorLogStatus.NotFound))
            {
                return SubtaskResult.StatusCode.Failed;
            }
            if (m_results.All(r => StatusOK.Contains(r.Status)))
            {
                return SubtaskResult.StatusCode.Success;
            }
            return SubtaskResult.StatusCode.PartiallyFailed;
        }

        private bool NeedReboot()
        {
            return m_results.Any(r => r.Status == DscMonitorLogStatus.DifferedAndRevised);
        }

        /// <summary>
        /// A status of 2 asks for a dynamic update, 3 for a reboot, and any other value does
        /// nothing. Only the reboot path can mark results as a reboot error.
        /// </summary>
        private void RebootDevice(ushort settingsReflectionStatus)
        {
            if (settingsReflectionStatus == 2)
            {
                ExecuteDynamicUpdate();
                return;
            }

            if (settingsReflectionStatus != 3)
            {
                return;
            }

            var rebootCompleted = false;
            // The confirmer is created before the reboot command is sent.
            var rebootConfirmer = new DeviceRebootConfirmer(IPAddr, SnmpParams);
            try
            {
                // An exception from Reboot is swallowed and treated as a failed reboot.
                rebootCompleted = Reboot();
            }
            catch
            {
            }

            if (rebootCompleted)
            {
                rebootCompleted = rebootConfirmer.Confirm(RebootConfirmPeriod, RebootConfirmTimeout);
            }

            // A failed reboot command or confirmation changes every revised result to
            // DifferedAndRebootError.
            if (!rebootCompleted)
            {
                foreach (var r in m_results.Where(r => r.Status == DscMonitorLogStatus.DifferedAndRevised))
                {
                    r.Status = DscMonitorLogStatus.DifferedAndRebootError;
                }
            }
        }

        /// <summary>
        /// This method and the helpers below delegate to the owning task; the cast throws if
        /// TaskBase is not a DscMonitorTask.
        /// </summary>
        private bool NeedRevise()
        {
            return ((DscMonitorTask)TaskBase).NeedRevise();
        }

        private DscMaster GetMaster(Guid dcmId)
        {
            return ((DscMonitorTask)TaskBase).GetMaster(dcmId);

        }

        private byte[] GetData(string path)
        {
            return ((DscMonitorTask)TaskBase).GetData(path);
        }

        private string[] GetIgnorePathes()
        {
            return ((DscMonitorTask)TaskBase).GetIgnorePathes();
        }
    }
}
