using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;
using Selnevel.PelneNex.Protocol.Snmp.Smop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using ErrorStatus = Selnevel.PelneNex.Protocol.Snmp.Smop.SmopResponse.ErrorStatus;

namespace Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp
{
    /// <summary>
    /// SNMP reads and writes of one printer (MIB-II, Host Resources MIB and Printer-MIB), over
    /// Protocol.Snmp.Smop requests through a <see cref="Requester"/>. The static members pick the working
    /// parameter set first (from a list, or from the device's stored credentials).
    /// </summary>
    public class Device
    {
        private static NLog.Logger s_logger = NLog.LogManager.GetCurrentClassLogger();

        private const string SysDescr = "1.3.6.1.2.1.1.1.0";
        private const string SysName = "1.3.6.1.2.1.1.5.0";
        private const string SysLocation = "1.3.6.1.2.1.1.6.0";
        private const string IfPhysAddress = "1.3.6.1.2.1.2.2.1.6";
        private const string IpAdEntIfIndex = "1.3.6.1.2.1.4.20.1.2";
        private const string IpAdEntNetMask = "1.3.6.1.2.1.4.20.1.3";
        private const string IpRouteNextHopDefault = "1.3.6.1.2.1.4.21.1.7.0.0.0.0";
        private const string HrStorageType = "1.3.6.1.2.1.25.2.3.1.2";
        private const string HrStorageDescr = "1.3.6.1.2.1.25.2.3.1.3";
        private const string HrStorageAllocationUnits = "1.3.6.1.2.1.25.2.3.1.4";
        private const string HrStorageSize = "1.3.6.1.2.1.25.2.3.1.5";
        private const string HrDeviceType = "1.3.6.1.2.1.25.3.2.1.2";
        private const string HrDeviceDescr = "1.3.6.1.2.1.25.3.2.1.3";
        private const string HrDevicePrinter = "1.3.6.1.2.1.25.3.1.5";
        private const string PrtGeneralCurrentLocalization = "1.3.6.1.2.1.43.5.1.1.2.1";
        private const string PrtGeneralReset = "1.3.6.1.2.1.43.5.1.1.3.1";
        private const string PrtConsoleLocalization = "1.3.6.1.2.1.43.5.1.1.10.1";
        private const string PrtGeneralSerialNumber = "1.3.6.1.2.1.43.5.1.1.17.1";
        private const string PrtLocalizationCharacterSet = "1.3.6.1.2.1.43.7.1.1.4.1.";
        private const string PrtMarkerLifeCount = "1.3.6.1.2.1.43.10.2.1.4.1.1";
        private const string PrtMarkerProcessColorants = "1.3.6.1.2.1.43.10.2.1.6.1.1";
        private const string PrtMediaPathMaxSpeedPrintUnit = "1.3.6.1.2.1.43.13.4.1.2.1.1";
        private const string PrtMediaPathMaxSpeed = "1.3.6.1.2.1.43.13.4.1.4.1.1";
        private const string PrtInterpreterLangFamily = "1.3.6.1.2.1.43.15.1.1.2";
        private const string PrtInterpreterLangLevel = "1.3.6.1.2.1.43.15.1.1.3";
        private const string PrtInterpreterDescription = "1.3.6.1.2.1.43.15.1.1.5";
        private const string PrtInterpreterVersion = "1.3.6.1.2.1.43.15.1.1.6";
        private const string PrtConsoleDisplayBufferText = "1.3.6.1.2.1.43.16.5.1.2";

        /// <summary>prtGeneralReset value powerCycleReset(4).</summary>
        private const int PowerCycleReset = 4;

        /// <summary>sysUpTime is polled every 30 s for up to 10 min after a reset.</summary>
        private const int RebootConfirmPeriod = 30 * 1000;
        private const int RebootConfirmTimeout = 10 * 60 * 1000;

        private const string Selnevel = "Selnevel";

        private readonly Requester m_requester;

        public Device(IPAddress i_target, SnmpParameters i_snmpParam)
        {
            m_requester = new Requester(i_target, i_snmpParam);
        }

        #region parameters

        /// <summary>
        /// The first parameter set the device answers. Throws DeviceCommunicationException(Timeout)
        /// when none answers.
        /// </summary>
        public static SnmpParameters GetSnmpParameters(IPAddress i_addr, ICollection<SnmpParameters> i_snmpParams)
        {
            var param = new Requester(i_addr, i_snmpParams).GetSnmpParam();
            if (param == null)
                throw new DeviceCommunicationException(DeviceCommunicationException.REASON.Timeout);
            return param;
        }

        /// <summary>
        /// The device's stored SNMP credentials of this privilege (v3 before v1), checked against the
        /// device. Throws NoSNMPAuthInfo when none is stored and Timeout when none answers.
        /// </summary>
        public static SnmpParameters GetSnmpParameters(Guid i_deviceId, DeviceAuthInfoDto.AccessPrivilege i_privilege, int i_timeout, int i_retries)
        {
            var device = RouterAPIFacade.GetDevice(i_deviceId);
            var candidates = new[] { "snmpv3", "snmpv1" }
                .Select(p => RouterAPIFacade.GetDeviceCredential(i_deviceId, p, i_privilege))
                .Where(c => c != null)
                .Select(c => SnmpParams.CreateSnmpParameters(c, i_timeout, i_retries))
                .Where(p => p != null).ToList();
            if (device == null || candidates.Count == 0)
                throw new DeviceCommunicationException(DeviceCommunicationException.REASON.NoSNMPAuthInfo);
            return GetSnmpParameters(device.GetAddress(), candidates);
        }

        /// <summary>
        /// As GetSnmpParameters, but null when no stored credential works.
        /// </summary>
        public static SnmpParameters GetValidSnmpParameters(Guid i_deviceId, DeviceAuthInfoDto.AccessPrivilege i_privilege, int i_timeout, int i_retries)
        {
            try
            {
                return GetSnmpParameters(i_deviceId, i_privilege, i_timeout, i_retries);
            }
            catch (DeviceCommunicationException e)
            {
                s_logger.Info("no valid {0} snmp parameter for {1}: {2}", i_privilege, i_deviceId, e.Reason);
                return null;
            }
        }

        #endregion

        #region instance reads

        private ResponseOid Get(string i_oid)
        {
            var oid = m_requester.Gets(new RequestOid("v", i_oid))?.GetOid("v");
            if (oid == null || oid.Status != ErrorStatus.NoError || oid.Data == null
                || oid.Type == ResponseOid.NOSUCH || oid.Type == ResponseOid.NOSUCH_INSTANCE || oid.Type == ResponseOid.END_OF_MIB_VIEW)
                return null;
            return oid;
        }

        private string GetString(string i_oid)
        {
            return Get(i_oid)?.GetValueAsString();
        }

        private int GetInt(string i_oid, int i_default)
        {
            var value = Get(i_oid)?.GetValue();
            return value is int || value is uint ? Convert.ToInt32(value) : i_default;
        }

        /// <summary>The rows of a table walk over the given columns (named by their OIDs).</summary>
        private IEnumerable<ResponseOid[]> Walk(params string[] i_columns)
        {
            var table = m_requester.GetTable(i_columns.Select(c => new RequestOid(c, c)).ToArray());
            return table?.Walk ?? new ResponseOid[0][];
        }

        private IEnumerable<ResponseOid> Column(string i_column)
        {
            return Walk(i_column).Select(r => ResponseWalk.Find(r, i_column)).Where(o => o != null && o.Data != null);
        }

        private static string Str(ResponseOid[] i_row, string i_column)
        {
            return ResponseWalk.Find(i_row, i_column)?.GetValueAsString();
        }

        private static int Int(ResponseOid[] i_row, string i_column)
        {
            var value = ResponseWalk.Find(i_row, i_column)?.GetValue();
            return value is int || value is uint ? Convert.ToInt32(value) : 0;
        }

        /// <summary>The MAC of the interface that holds the target address, else the first non-empty one.</summary>
        public PhysicalAddress GetMacAddress()
        {
            var macs = Walk(IfPhysAddress).Select(r => ResponseWalk.Find(r, IfPhysAddress))
                .Where(o => o?.Data != null && o.Data.Length == 6).ToList();
            var ifIndex = m_requester.Target.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork
                ? GetString(IpAdEntIfIndex + "." + m_requester.Target) : null;
            var mac = macs.FirstOrDefault(o => ifIndex != null && o.Oid.EndsWith("." + ifIndex)) ?? macs.FirstOrDefault();
            return mac == null ? null : new PhysicalAddress(mac.Data);
        }

        /// <summary>Subnet mask of the target address and the default route's next hop.</summary>
        public Tuple<IPAddress, IPAddress> GetNetmaskAndNetxHop()
        {
            var mask = Get(IpAdEntNetMask + "." + m_requester.Target)?.GetValue() as IPAddress;
            var hop = Get(IpRouteNextHopDefault)?.GetValue() as IPAddress;
            return Tuple.Create(mask, hop);
        }

        /// <summary>The IPv4 address on the interface with this MAC.</summary>
        public IPAddress GetIpV4Address(PhysicalAddress i_mac)
        {
            var mac = Walk(IfPhysAddress).Select(r => ResponseWalk.Find(r, IfPhysAddress))
                .FirstOrDefault(o => o?.Data != null && new PhysicalAddress(o.Data).Equals(i_mac));
            if (mac == null)
                return null;
            var ifIndex = ResponseOid.GetLastOid(mac.Oid).ToString();
            var entry = Column(IpAdEntIfIndex).FirstOrDefault(o => o.GetValueAsString() == ifIndex);
            return entry == null ? null : IPAddress.Parse(string.Join(".", entry.Oid.Split('.').Skip(10)));
        }

        public string GetSerialNumber()
        {
            return GetString(PrtGeneralSerialNumber);
        }

        /// <summary>The first of the given private OIDs that answers.</summary>
        public string GetSerialNumber(ICollection<RequestOid> i_oids)
        {
            return i_oids.Select(o => GetString(o.Oid)).FirstOrDefault(s => !string.IsNullOrWhiteSpace(s));
        }

        public string GetProductName(ICollection<RequestOid> i_oids)
        {
            return GetSerialNumber(i_oids);
        }

        public string GetDeviceName()
        {
            return GetString(SysName);
        }

        public string GetLocation()
        {
            return GetString(SysLocation);
        }

        /// <summary>
        /// Manufacturer and product name from the printer's hrDeviceDescr ("Manufacturer Product"),
        /// else sysDescr.
        /// </summary>
        public string[] GetManufactureAndProductName()
        {
            var printer = Walk(HrDeviceType, HrDeviceDescr).FirstOrDefault(r => Str(r, HrDeviceType) == HrDevicePrinter);
            var descr = (printer != null ? Str(printer, HrDeviceDescr) : null) ?? GetString(SysDescr) ?? string.Empty;
            var parts = descr.Trim().Split(new[] { ' ' }, 2);
            return new[] { parts[0], parts.Length > 1 ? parts[1] : string.Empty };
        }

        public int GetNumOfColors()
        {
            return GetInt(PrtMarkerProcessColorants, 0);
        }

        /// <summary>Max speed and its unit of media path 1; null when the device has none.</summary>
        public Tuple<int, int> GetMediaPath1()
        {
            var speed = Get(PrtMediaPathMaxSpeed);
            var unit = Get(PrtMediaPathMaxSpeedPrintUnit);
            if (speed == null || unit == null)
                return null;
            return Tuple.Create(Convert.ToInt32(speed.GetValue()), Convert.ToInt32(unit.GetValue()));
        }

        #endregion

        #region static reads

        public static string GetSerialNumber(IPAddress i_addr, SnmpParameters i_snmpParam)
        {
            return new Device(i_addr, i_snmpParam).GetSerialNumber();
        }

        public static string GetSerialNumber(IPAddress i_addr, SnmpParameters i_snmpParam, ICollection<RequestOid> i_oids)
        {
            return new Device(i_addr, i_snmpParam).GetSerialNumber(i_oids);
        }

        public static bool IsSelnevel(IPAddress i_addr, SnmpParameters i_snmpParam)
        {
            return Selnevel.Equals(new Device(i_addr, i_snmpParam).GetManufactureAndProductName()[0], StringComparison.InvariantCultureIgnoreCase);
        }

        public static string GetSelnevelProductName(IPAddress i_addr, SnmpParameters i_snmpParam)
        {
            return new Device(i_addr, i_snmpParam).GetManufactureAndProductName()[1];
        }

        public static PhysicalAddress GetMacAddress(IPAddress i_addr, SnmpParameters i_snmpParam)
        {
            return new Device(i_addr, i_snmpParam).GetMacAddress();
        }

        public static PhysicalAddress GetMacAddress(IPAddress i_addr, ICollection<SnmpParameters> i_snmpParams)
        {
            return GetMacAddress(i_addr, GetSnmpParameters(i_addr, i_snmpParams));
        }

        public static int GetVendorId(IPAddress i_addr, SnmpParameters i_snmpParam)
        {
            return new Requester(i_addr, i_snmpParam).GetVendorId();
        }

        public static int GetVendorId(IPAddress i_addr, ICollection<SnmpParameters> i_snmpParams)
        {
            return new Requester(i_addr, i_snmpParams).GetVendorId();
        }

        public static string GetDeviceName(IPAddress i_addr, SnmpParameters i_snmpParam)
        {
            return new Device(i_addr, i_snmpParam).GetDeviceName();
        }

        public static string GetLocation(IPAddress i_addr, SnmpParameters i_snmpParam)
        {
            return new Device(i_addr, i_snmpParam).GetLocation();
        }

        /// <summary>prtMarkerLifeCount of marker 1; -1 when the device does not answer it.</summary>
        public static long GetLifeCount(IPAddress i_addr, SnmpParameters i_snmpParam)
        {
            var value = new Device(i_addr, i_snmpParam).Get(PrtMarkerLifeCount)?.GetValue();
            return value is int || value is uint ? Convert.ToInt64(value) : -1;
        }

        /// <summary>True when the Host Resources device table lists a printer.</summary>
        public static bool IsPrinter(IPAddress i_addr, SnmpParameters i_snmpParam)
        {
            return new Device(i_addr, i_snmpParam).Column(HrDeviceType).Any(o => o.GetValueAsString() == HrDevicePrinter);
        }

        /// <summary>The Host Resources devices other than the printer itself: type (last arc), description, index.</summary>
        public static List<OptionUnitDto> GetDeviceOptions(IPAddress i_addr, SnmpParameters i_snmpParam)
        {
            return new Device(i_addr, i_snmpParam).Walk(HrDeviceType, HrDeviceDescr)
                .Where(r => Str(r, HrDeviceType) != null && Str(r, HrDeviceType) != HrDevicePrinter)
                .Select(r => new OptionUnitDto
                {
                    OptionUnitType = (int)ResponseOid.GetLastOid(Str(r, HrDeviceType)),
                    OptionUnitDescription = Str(r, HrDeviceDescr),
                    OptionUnitLocation = (int)ResponseOid.GetLastOid(ResponseWalk.Find(r, HrDeviceType).Oid)
                }).ToList();
        }

        public static List<OptionUnitDto> GetDeviceOptions(IPAddress i_addr, ICollection<SnmpParameters> i_snmpParams)
        {
            return GetDeviceOptions(i_addr, GetSnmpParameters(i_addr, i_snmpParams));
        }

        public static ICollection<string> GetInterpreterDescription(IPAddress i_addr, SnmpParameters i_snmpParam)
        {
            return new Device(i_addr, i_snmpParam).Column(PrtInterpreterDescription).Select(o => o.GetValueAsString()).ToList();
        }

        public static ICollection<string> GetInterpreterDescription(IPAddress i_addr, ICollection<SnmpParameters> i_snmpParams)
        {
            return GetInterpreterDescription(i_addr, GetSnmpParameters(i_addr, i_snmpParams));
        }

        public static ICollection<InterpreterDto> GetInterpreters(IPAddress i_addr, SnmpParameters i_snmpParam)
        {
            return new Device(i_addr, i_snmpParam).Walk(PrtInterpreterLangFamily, PrtInterpreterLangLevel, PrtInterpreterDescription, PrtInterpreterVersion)
                .Select(r => new InterpreterDto
                {
                    LangFamily = Int(r, PrtInterpreterLangFamily),
                    LangLevel = Str(r, PrtInterpreterLangLevel),
                    Description = Str(r, PrtInterpreterDescription),
                    Version = Str(r, PrtInterpreterVersion)
                }).ToList();
        }

        public static ICollection<InterpreterDto> GetInterpreters(IPAddress i_addr, ICollection<SnmpParameters> i_snmpParams)
        {
            return GetInterpreters(i_addr, GetSnmpParameters(i_addr, i_snmpParams));
        }

        public static ICollection<HrStorageDto> GetStorages(IPAddress i_addr, SnmpParameters i_snmpParam)
        {
            return new Device(i_addr, i_snmpParam).Walk(HrStorageType, HrStorageDescr, HrStorageAllocationUnits, HrStorageSize)
                .Where(r => Str(r, HrStorageType) != null)
                .Select(r => new HrStorageDto
                {
                    StorageType = (int)ResponseOid.GetLastOid(Str(r, HrStorageType)),
                    Description = Str(r, HrStorageDescr),
                    Unit = Int(r, HrStorageAllocationUnits),
                    Size = Int(r, HrStorageSize)
                }).ToList();
        }

        public static ICollection<HrStorageDto> GetStorages(IPAddress i_addr, ICollection<SnmpParameters> i_snmpParams)
        {
            return GetStorages(i_addr, GetSnmpParameters(i_addr, i_snmpParams));
        }

        /// <summary>The lines of the console display buffer.</summary>
        public static ICollection<string> GetConsoleDisplayContent(IPAddress i_addr, SnmpParameters i_snmpParam)
        {
            return new Device(i_addr, i_snmpParam).Column(PrtConsoleDisplayBufferText).Select(o => o.GetValueAsString()).ToList();
        }

        /// <summary>IANA charset (prtLocalizationCharacterSet) of the given localization index; 106 (UTF-8) if unknown.</summary>
        private int GetCharset(string i_localizationOid)
        {
            var index = GetInt(i_localizationOid, -1);
            return index < 0 ? 106 : GetInt(PrtLocalizationCharacterSet + index, 106);
        }

        public static int GetGeneralCurrentCharset(IPAddress i_addr, SnmpParameters i_snmpParam)
        {
            return new Device(i_addr, i_snmpParam).GetCharset(PrtGeneralCurrentLocalization);
        }

        public static int GetConsoleCharset(IPAddress i_addr, SnmpParameters i_snmpParam)
        {
            return new Device(i_addr, i_snmpParam).GetCharset(PrtConsoleLocalization);
        }

        public static string GetProductVersion(IPAddress i_addr, SnmpParameters i_snmpParam, RequestOid i_oid)
        {
            return new Device(i_addr, i_snmpParam).GetString(i_oid.Oid);
        }

        public static string GetProductVersion(IPAddress i_addr, ICollection<SnmpParameters> i_snmpParams, RequestOid i_oid)
        {
            return GetProductVersion(i_addr, GetSnmpParameters(i_addr, i_snmpParams), i_oid);
        }

        /// <summary>E1 models carry an EFI controller, named in a device description.</summary>
        public static bool IsEfi(IPAddress i_addr, SnmpParameters i_snmpParam)
        {
            return new Device(i_addr, i_snmpParam).Column(HrDeviceDescr).Any(o => o.GetValueAsString().IndexOf("EFI", StringComparison.InvariantCultureIgnoreCase) >= 0);
        }

        public static bool IsEfi(IPAddress i_addr, ICollection<SnmpParameters> i_snmpParams)
        {
            return IsEfi(i_addr, GetSnmpParameters(i_addr, i_snmpParams));
        }

        /// <summary>
        /// Unit codes, web service information and SDS support come from the maker's private MIB,
        /// whose objects the code does not name: the device reports none (null / empty / false).
        /// </summary>
        public static ICollection<string> GetUnitCode(IPAddress i_addr, SnmpParameters i_snmpParam)
        {
            return null;
        }

        public static ICollection<string> GetUnitCodes(IPAddress i_addr, ICollection<SnmpParameters> i_snmpParams)
        {
            return GetUnitCode(i_addr, GetSnmpParameters(i_addr, i_snmpParams));
        }

        public static IDictionary<string, string> GetWebServiceInfo(IPAddress i_addr, SnmpParameters i_snmpParam)
        {
            return new Dictionary<string, string>();
        }

        public static IDictionary<string, string> GetWebServiceInfo(IPAddress i_addr, ICollection<SnmpParameters> i_snmpParams)
        {
            return GetWebServiceInfo(i_addr, GetSnmpParameters(i_addr, i_snmpParams));
        }

        public static bool HasSds(IPAddress i_addr, SnmpParameters i_snmpParam)
        {
            return GetWebServiceInfo(i_addr, i_snmpParam).Keys.Any(k => k.IndexOf("SDS", StringComparison.InvariantCultureIgnoreCase) >= 0);
        }

        #endregion

        #region writes

        private static ErrorStatus Set(IPAddress i_addr, SnmpParameters i_snmpParam, RequestOid i_oid)
        {
            var response = new Requester(i_addr, i_snmpParam).Sets(i_oid);
            if (response == null)
                return ErrorStatus.GenErr;
            return response.Status != ErrorStatus.NoError ? response.Status : response.SetOid(i_oid.Name)?.Status ?? ErrorStatus.NoError;
        }

        public static ErrorStatus SetDeviceName(IPAddress i_addr, string i_deviceName, SnmpParameters i_snmpParam)
        {
            return Set(i_addr, i_snmpParam, new RequestOid("sysName", SysName, SmopRequest.OCTETSTRING, i_deviceName ?? string.Empty));
        }

        public static ErrorStatus SetLocation(IPAddress i_addr, string i_location, SnmpParameters i_snmpParam)
        {
            return Set(i_addr, i_snmpParam, new RequestOid("sysLocation", SysLocation, SmopRequest.OCTETSTRING, i_location ?? string.Empty));
        }

        /// <summary>
        /// Restarts the printer by setting prtGeneralReset to powerCycleReset(4), then confirms the
        /// restart through sysUpTime (DeviceRebootConfirmer). A refused write throws its SNMP
        /// reason, an unconfirmed restart RebootConfirmTimeout; with i_ignoreException a failing
        /// confirmation (or the answer lost as the device goes down) counts as done.
        /// </summary>
        public static bool Reset(IPAddress i_addr, SnmpParameters i_snmpParam, Guid i_deviceId, bool i_ignoreException)
        {
            using (var confirmer = new DeviceRebootConfirmer(i_addr, i_snmpParam, i_deviceId))
            {
                ErrorStatus status;
                try
                {
                    status = Set(i_addr, i_snmpParam, new RequestOid("prtGeneralReset", PrtGeneralReset, SmopRequest.INTEGER, PowerCycleReset));
                }
                catch (TimeoutException) when (i_ignoreException)
                {
                    return true;
                }
                s_logger.Info("reset {0}/{1}: {2}", i_deviceId, i_addr, status);
                if (status != ErrorStatus.NoError)
                    throw new DeviceCommunicationException(status);
                try
                {
                    if (!confirmer.Confirm(RebootConfirmPeriod, RebootConfirmTimeout))
                        throw new DeviceCommunicationException(DeviceCommunicationException.REASON.RebootConfirmTimeout);
                }
                catch (Exception e) when (i_ignoreException)
                {
                    s_logger.Info(e, "reboot of {0} not confirmed.", i_addr);
                }
                return true;
            }
        }

        /// <summary>
        /// Power off is an object of the maker's private MIB that the code does not name; the
        /// request is refused as unsupported.
        /// </summary>
        public static bool PowerOff(IPAddress i_addr, SnmpParameters i_snmpParam)
        {
            throw new DeviceCommunicationException(DeviceCommunicationException.REASON.SNMPNotSupport);
        }

        public static bool PowerOff(IPAddress i_addr, ICollection<SnmpParameters> i_snmpParams)
        {
            return PowerOff(i_addr, GetSnmpParameters(i_addr, i_snmpParams));
        }

        #endregion
    }
}
