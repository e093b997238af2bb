 /*
  * Gathers printer information and performs management actions by dispatching to the SNMP, CPCA,
  * DIS and Sylph helper layers, each of which is a class also named Device in its own namespace.
  * Most public methods are thin pass-throughs to the SNMP helper. Their overloads accept either
  * one SnmpParameters or a collection, and the collection form lets the helper pick the set to
  * use. GetPrinter and GetMacAndSerial combine several reads: a private MIB value is used only
  * when it is non-blank, and CPCA is queried when the serial is still missing. Reset chooses
  * between CPCA and SNMP from the model check, and the credential methods turn the selected SNMP
  * parameter set into JSON-serialized DeviceAuthInfo records.
  */
 using Selnevel.PelneNex.Protocol.Dis;
using Selnevel.PelneNex.Protocol.Dis.Definitions.DslMl;
using Selnevel.PelneNex.Protocol.Snmp.Smop;
using Selnevel.Bridemex.Protocol.Sylph;
using Selnevel.Bridemex.Protocol.Sylph.Model.Commands;
using Selnevel.BRIDEMEX.MC.DTO;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.DTO.MA.DeviceCredential;
using Newtonsoft.Json;
using NLog;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Cpca;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Sylph;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using DeviceAuthInfo = Selnevel.BRIDEMEX.MC.DTO.MA.DeviceAuthInfoDto;
using ErrorStatus = Selnevel.PelneNex.Protocol.Snmp.Smop.SmopResponse.ErrorStatus;

namespace Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons
{
    /// <summary>
    ///		Device class.
    /// </summary>
    public static class Device
    {
        #region Member
        /// <summary>
        /// Shared by every static method in the class, so all log lines from this facade appear
        /// under one logger name.
        /// </summary>
        private static NLog.Logger s_logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Written into PrinterPostDto.DeviceType by GetPrinter, so every DTO it builds is tagged
        /// as a printer.
        /// </summary>
        internal const string DEVICE_TYPE_PRINTER = "Printer";

        /// <summary>
        /// CPCA ResetRequest.
        /// </summary>
        private const ushort CpcaResetID = 0x2A;
        #endregion Member

        /// <summary>
        /// Passes a null private MIB setting, so only the standard serial read and the CPCA
        /// fallback can supply the serial.
        /// </summary>
        public static bool GetMacAndSerial(IPAddress i_addr, ICollection<SnmpParameters> i_snmpParams, out PhysicalAddress o_mac, out string o_serial)
        {
            return GetMacAndSerial(i_addr, i_snmpParams, out o_mac, out o_serial, null);
        }

        public static bool GetMacAndSerial(IPAddress i_addr, SnmpParameters i_snmpParam, out PhysicalAddress o_mac, out string o_serial)
        {
            // Wraps the single set in a one-element list, so that set is both the SNMP candidate
            // and the source of the CPCA timeout and retries.
            return GetMacAndSerial(i_addr, new List<SnmpParameters> { i_snmpParam }, out o_mac, out o_serial, null);
        }

        /// <summary>
        /// The first SnmpParameters entry supplies the timeout and retries for the CPCA fallback,
        /// so the collection must not be empty. Serial number lookup order: the standard serial is
        /// read first. A private MIB serial replaces it only if that one is not blank. CPCA is
        /// queried only when both came back empty and the device is identified as Selnevel. The
        /// return value reflects only whether a MAC was found; o_serial may still be null or empty.
        /// </summary>
        public static bool GetMacAndSerial(IPAddress i_addr, ICollection<SnmpParameters> i_snmpParams, out PhysicalAddress o_mac, out string o_serial, PrivateMibSetting i_privateMibSetting)
        {
            // ElementAt(0) on an empty collection throws ArgumentOutOfRangeException before any
            // network traffic. Timeout and retries come from this first entry even when a
            // different entry is selected below.
            int timeout = i_snmpParams.ElementAt(0).Timeout;
            int retries = i_snmpParams.ElementAt(0).Retries;
            // Resolves one parameter set from the candidates. Every later SNMP read in this method
            // reuses it, so only the CPCA call sees the first entry's timings.
            var snmpParameters = Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp.Device.GetSnmpParameters(i_addr, i_snmpParams);
            o_serial = Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp.Device.GetSerialNumber(i_addr, snmpParameters);
            // The null-conditional makes a null setting and a setting with a null SerialNumber
            // behave the same way: no private MIB read is made.
            if (i_privateMibSetting?.SerialNumber != null)
            {
                var serialNumber = Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp.Device.GetSerialNumber(i_addr, snmpParameters, i_privateMibSetting.SerialNumber);
                // Example: the standard read gives "AB123" and the private MIB read gives "   ";
                // the whitespace check keeps "AB123". If the private read gives "XY9", that value
                // wins.
                o_serial = string.IsNullOrWhiteSpace(serialNumber) ? o_serial : serialNumber;
            }
            // This is a null-or-empty check, not a whitespace check, so a serial of spaces from
            // the standard read is kept as is. The vendor check is an extra SNMP round trip and
            // runs only when the serial is empty.
            if (string.IsNullOrEmpty(o_serial) && Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp.Device.IsSelnevel(i_addr, snmpParameters))
            {
                // The CPCA result replaces o_serial unconditionally, so a null or empty answer
                // from it is what the caller receives.
                o_serial = Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Cpca.Device.GetSerialNumber(i_addr, timeout, retries);
            }
            // The MAC address is read after the serial, and the return value depends on it alone.
            // A found MAC with no serial still returns true.
            o_mac = Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp.Device.GetMacAddress(i_addr, snmpParameters);
            return o_mac != null;
        }

        /// <summary>
		///   Get option list.
		/// </summary>
        /// <param name="i_target">Target IP address.</param>
		/// <param name="i_snmpParams">SNMP settings.</param>
		/// <returns>List of option unit DTO.</returns>
		public static List<OptionUnitDto> GetDeviceOptions(IPAddress i_target, ICollection<SnmpParameters> i_snmpParams)
        {
            // Lets the SNMP helper choose which of the supplied parameter sets to use for reading
            // option units.
            return Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp.Device.GetDeviceOptions(i_target, i_snmpParams);
        }

        public static List<OptionUnitDto> GetDeviceOptions(IPAddress i_target, SnmpParameters i_snmpParam)
        {
            // Queries the options with exactly this parameter set, with no selection among
            // alternatives.
            return Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp.Device.GetDeviceOptions(i_target, i_snmpParam);
        }

        /// <summary>
        /// Goes straight to CPCA with the caller's timeout and retries; no SNMP parameters are
        /// involved.
        /// </summary>
        public static List<FirmwareDto> GetVersionInfo(IPAddress i_ip, int i_timeout, int i_retries)
        {
            return Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Cpca.Device.GetVersionInfo(i_ip, i_timeout, i_retries);
        }

        /// <summary>
        /// Get Printer Information
        /// </summary>
        /// <param name="target">IPAddress of Printer</param>
        /// <param name="i_snmpParams">Snmp Parameterss</param>
        /// <returns>Printer Information</returns>
        public static PrinterPostDto GetPrinter(IPAddress target, ICollection<SnmpParameters> i_snmpParams)
        {
            // Passes a null private MIB setting, so serial and product name come only from the
            // standard reads and the CPCA fallback.
            return GetPrinter(target, i_snmpParams, null);
        }

        public static PrinterPostDto GetPrinter(IPAddress target, SnmpParameters i_snmpParam)
        {
            // Reaches the three-argument overload through the collection overload, so the private
            // MIB setting is again null.
            return GetPrinter(target, new List<SnmpParameters> { i_snmpParam });
        }

        /// <summary>
        /// Builds the DTO from one selected parameter set. It returns null when selection throws,
        /// when no MAC is found, or when any read in the main block throws. A failed host name
        /// lookup is only logged and leaves the host name empty.
        /// </summary>
        public static PrinterPostDto GetPrinter(IPAddress target, ICollection<SnmpParameters> i_snmpParams, PrivateMibSetting i_privateMibSettings)
        {
            SnmpParameters snmpParameters;
            try
            {
                // If no candidate set can be chosen, the exception ends the method with null
                // before DNS or any device read is attempted.
                snmpParameters = Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp.Device.GetSnmpParameters(target, i_snmpParams);
            }
            catch (Exception ex)
            {
                s_logger.Error(ex, "Failed to get snmp parameters for {0}, may be no response.", target.ToString());
                return null;
            }
            // The address family decides which address field holds the target and which one must
            // be looked up from the device.
            bool isIPv4 = target.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork;

            string hostName = string.Empty;
            try
            {
                // A reverse DNS lookup. Both catch branches only log, so an unresolvable address
                // still yields a DTO with an empty host name.
                hostName = Dns.GetHostEntry(target).HostName;
            }
            catch (System.Net.Sockets.SocketException se)
            {
                s_logger.Info(se, "Cannot resolve a host name from IP address:" + target.ToString());
            }
            catch (Exception e)
            {
                s_logger.Info(e, "Failed to resolve a host name from IP address:" + target.ToString());
            }

            var printerDto = new PrinterPostDto();

            // One helper instance bound to the target and the selected parameters serves every
            // read below, so all of them use the same credentials.
            var deviceInfo = new Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp.Device(target, snmpParameters);
            try
            {
                printerDto.PhysicalAddress = deviceInfo.GetMacAddress();
                // The MAC is mandatory: without it nothing else is collected and the caller gets
                // null.
                if (printerDto.PhysicalAddress == null)
                {
                    s_logger.Error("Failed to get phisical address: " + target.ToString());
                    return null;
                }
                if (isIPv4)
                {
                    printerDto.IPv4Address = target;
                    printerDto.IPv6Address = null;
                    // Item1 is stored as the subnet mask and Item2 as the gateway. These are only
                    // read for an IPv4 target; IPv6 targets leave both fields at their defaults.
                    var netmaskAndNetxHop = deviceInfo.GetNetmaskAndNetxHop();
                    printerDto.SubnetMask = netmaskAndNetxHop.Item1;
                    printerDto.GatewayAddress = netmaskAndNetxHop.Item2;
                }
                else
                {
                    // For an IPv6 target, the device's IPv4 address is found by the MAC read
                    // above, so that read must come first.
                    printerDto.IPv4Address = deviceInfo.GetIpV4Address(printerDto.PhysicalAddress);
                    printerDto.IPv6Address = target;
                }
                // Uses the same override rule as GetMacAndSerial: the private MIB serial replaces
                // this value only when it is non-blank.
                printerDto.SerialNumber = deviceInfo.GetSerialNumber();
                if (i_privateMibSettings?.SerialNumber != null)
                {
                    var serialNumber = deviceInfo.GetSerialNumber(i_privateMibSettings.SerialNumber);
                    printerDto.SerialNumber = string.IsNullOrWhiteSpace(serialNumber) ? printerDto.SerialNumber : serialNumber;
                }
                printerDto.DeviceName = deviceInfo.GetDeviceName();
                var manufactureAndProductName = deviceInfo.GetManufactureAndProductName();
                // Index 0 is the manufacturer and index 1 the product name. A shorter array throws
                // IndexOutOfRangeException, which the catch below turns into a null result.
                printerDto.Manufacturer = manufactureAndProductName[0];
                printerDto.ProductName = manufactureAndProductName[1];
                if (i_privateMibSettings?.ProductName != null)
                {
                    // Replaces the product name only when the private MIB read is non-blank,
                    // mirroring the serial override.
                    var productName = deviceInfo.GetProductName(i_privateMibSettings.ProductName);
                    printerDto.ProductName = string.IsNullOrWhiteSpace(productName) ? printerDto.ProductName : productName;
                }
                printerDto.NumOfColors = deviceInfo.GetNumOfColors();
                printerDto.DeviceType = DEVICE_TYPE_PRINTER;
                // Credentials describe the selected parameter set only, not every candidate the
                // caller passed.
                printerDto.Credentials = CreateDeviceCredentials(snmpParameters);
                printerDto.Hostname = hostName;
                printerDto.Location = deviceInfo.GetLocation();
                // The CPCA serial fallback runs only when the manufacturer string exactly equals
                // "Selnevel". It uses the first supplied parameter set's timeout and retries, not
                // the selected set.
                if (String.IsNullOrEmpty(printerDto.SerialNumber) && printerDto.Manufacturer == "Selnevel")
                {
                    // In this case, do discovery with V1, maybe it's too slow.
                    printerDto.SerialNumber = Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Cpca.Device.GetSerialNumber(target, i_snmpParams.ElementAt(0).Timeout, i_snmpParams.ElementAt(0).Retries);
                }
                // The media path read is optional: null leaves both speed fields at their defaults
                // instead of failing the whole DTO.
                var mediaPath = deviceInfo.GetMediaPath1();
                if(mediaPath != null) {
                    printerDto.MediaPathMaxSpeed = mediaPath.Item1;
                    // Item2 is cast by numeric value to the DTO's print-unit enum, so the helper's
                    // numbers must line up with that enum's values.
                    printerDto.MediaPathMaxSpeedPrintUnit = (Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma.PrinterDto.MaxSpeedPrintUnit)mediaPath.Item2;
                }
            }
            catch (Exception e)
            {
                // Any exception in the block discards the partly filled DTO, so callers never
                // receive a half-populated printer.
                printerDto = null;
                s_logger.Error("Failed to get Printer information: " + target.ToString());
                s_logger.Error(e.ToString());
            }
            return printerDto;
        }

        public static PrinterPostDto GetPrinter(IPAddress target, SnmpParameters i_snmpParam, PrivateMibSetting i_privateMibSettings)
        {
            return GetPrinter(target, new List<SnmpParameters> { i_snmpParam }, i_privateMibSettings);
        }

        /// <summary>
        /// Returns the credential records for the parameter set that selection picks. It returns
        /// null when selection throws, and an empty array when the chosen set is neither SNMPv3 nor
        /// SNMPv1.
        /// </summary>
        public static ICollection<DeviceAuthInfo> ConfirmCredentials(IPAddress ipAddress, ICollection<SnmpParameters> snmpParams)
        {
            try
            {
                // SNMPプロトコルバージョンチェック
                return CreateDeviceCredentials(Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp.Device.GetSnmpParameters(ipAddress, snmpParams));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Get latest credential from SNMP parameters.
        /// </summary>
        private static ICollection<DeviceAuthInfo> CreateDeviceCredentials(SnmpParameters snmpParams)
        {
            // The SNMPv3 test runs first, so a set that matches SnmpV3Parameters is always
            // recorded as "snmpv3".
            if (snmpParams is SnmpV3Parameters snmpV3Params)
            {
                // One read-only record whose AuthData is the JSON form of the SNMPv3 credential
                // DTO.
                var credential = new DeviceAuthInfo
                {
                    AuthData = JsonConvert.SerializeObject(CreateSnmpV3Credential(snmpV3Params)),
                    Privilege = DeviceAuthInfo.AccessPrivilege.ReadOnly,
                    Protocol = "snmpv3",
                };
                return new[] { credential };
            }
            else if (snmpParams is SnmpV1Parameters snmpV1Params)
            {
                // Only the first community string is stored, even when several are configured. An
                // empty Communities list throws here.
                var credential = new SnmpV1CredentialDto
                {
                    Community = snmpV1Params.Communities[0]
                };
                var deviceCredential = new DeviceAuthInfo
                {
                    AuthData = JsonConvert.SerializeObject(credential),
                    Privilege = DeviceAuthInfo.AccessPrivilege.ReadOnly,
                    Protocol = "snmpv1",
                };
                return new[] { deviceCredential };
            }
            else
            {
                // Also reached when snmpParams is null, because a type pattern never matches null.
                return Array.Empty<DeviceAuthInfo>();
            }
        }

        /// <summary>
        /// Create SNMPv3 credential.
        /// </summary>
        /// <param name="snmpV3Params">SNMPv3 credential.</param>
        /// <returns>SNMPv3 credential.</returns>
        private static SnmpV3CredentialDto CreateSnmpV3Credential(SnmpV3Parameters snmpV3Params)
        {
            // Protocol fields are filled from the parameter object's own string conversions, so
            // the stored names follow whatever those methods return.
            return new SnmpV3CredentialDto
            {
                AuthPassword = snmpV3Params.AuthenticationPassword,
                AuthProtocol = snmpV3Params.GetAuthenticationHashAlgorithmString(),
                Context = snmpV3Params.ContextName,
                PrivPassword = snmpV3Params.PrivacyPassword,
                PrivProtocol = snmpV3Params.GetPrivacyAlgorithmString(),
                Username = snmpV3Params.UserName,

            };
        }

        public static ICollection<InstalledApplication> GetInstalledApplication(IPAddress ip, Guid deviceId)
        {
            // The deviceId argument is not used: the result comes only from the DIS query for MEAP
            // applications.
            return GetInstalledMeapApplication(ip);
        }

        public static ICollection<InstalledApplication> GetInstalledMeapApplication(IPAddress ip)
        {
            // Null when both DIS requests fail or time out; the method then returns null as well.
            var deviceType = GetDeviceType(ip);
            if (deviceType?.installedApplication != null)
            {
                // Drops null entries and entries without appDevInfo, because ConvertToInstalledApp
                // dereferences appDevInfo unconditionally.
                var installedApps = deviceType.installedApplication.Where(app => app != null && app.appDevInfo != null)
                    .Select(app => ConvertToInstalledApp(app)).ToList();
                return installedApps;
            }
            // Null covers both "no DIS answer" and "answer without an application list", while an
            // empty list means the device reported no usable entries.
            return null;
        }

        private static DeviceType GetDeviceType(IPAddress ip)
        {
            // Both requests are started before any wait, so the fallback request is already
            // running during the first five-second wait. The worst case is about ten seconds in
            // total.
            var disGetV3Request = DisClient.GetDeviceAsync(ip, 3, 3.034f);
            var disGetV1Request = DisClient.GetDeviceAsync(ip, 3, 3);
            var tasks = new Task<DeviceType>[] { disGetV3Request };
            // WaitAny returns -1 on timeout. A timeout and a faulted task are both treated as
            // failures and fall through to the other request.
            if (Task.WaitAny(tasks, TimeSpan.FromSeconds(5)) == -1 || tasks[0].IsFaulted)
            {
                tasks = new Task<DeviceType>[] { disGetV1Request };
                if (Task.WaitAny(tasks, TimeSpan.FromSeconds(5)) == -1 || tasks[0].IsFaulted)
                {
                    return null;
                }
                // Result does not block here, because WaitAny has just seen this task complete
                // without a fault.
                return disGetV1Request.Result;
            }
            // Reached only when the first request finished in time without faulting; its answer is
            // used and the fallback result is ignored.
            return disGetV3Request.Result;
        }

        /// <summary>
        /// Sylph path: Hello checks that the device answers, then a department credential is used
        /// to obtain an access token before the application list is read. The client is disposed on
        /// every return path through the using block.
        /// </summary>
        private static ICollection<InstalledApplication> GetInstalledAladdinApplications(IPAddress ip, Guid deviceId)
        {
            using (var sylph = new SylphClient(ip, deviceId.ToString(), true))
            {
                try
                {
                    // A failed Hello ends the method with null before any credential lookup is
                    // attempted.
                    sylph.Hello();
                }
                catch (SylphRestException e)
                {
                    s_logger.Info(e, "Echo failed.");
                    return null;
                }
                // No valid department credential means no token can be requested, and the method
                // returns null.
                DeptIdCredentialDto deptId = Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Sylph.Device.GetValidDeptIdCredential(sylph, deviceId);
                if (deptId != null)
                {
                    try
                    {
                        // The stored password must be numeric for long.Parse. Only
                        // SylphRestException is caught here, so a FormatException from the parse
                        // reaches the caller.
                        sylph.GetAccessToken(deptId.Username, long.Parse(deptId.Password));
                        var apps = sylph.GetApplications().Select(a => AladdinAppToInstalledApp(a)).ToList();
                        return apps;
                    }
                    catch (SylphRestException e)
                    {
                        s_logger.Warn(e, "GetAppList failed.");
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// AppNo and Version are turned into strings, and Enable maps to Started or Stopped.
        /// License stays null because the Sylph reply carries none.
        /// </summary>
        private static InstalledApplication AladdinAppToInstalledApp(GetApplicationListReplyParam.Application aladdin)
        {
            return new InstalledApplication
            {
                Application = new ApplicationDto
                {
                    AppType = Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma.ApplicationDto.MeapApplicationType.SDK,
                    Id = aladdin.AppNo.ToString(),
                    Name = aladdin.Name,
                    Version = aladdin.Version.ToString(),
                    Status = aladdin.Enable ? ApplicationDto.AppStatus.Started : ApplicationDto.AppStatus.Stopped,
                    Platform = Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma.ApplicationDto.ApplicationPlatform.Aladdin
                },
                License = null // License information is unavailable
            };
        }

        /// <summary>
        /// Status and AppType are cast by numeric value from the DIS types to the DTO enums, so
        /// each value maps by number, not by name.
        /// </summary>
        private static InstalledApplication ConvertToInstalledApp(InstalledApplicationType from)
        {
            InstalledApplication to = new InstalledApplication
            {
                Application = new ApplicationDto()
                {
                    Id = from.appDevInfo.id,
                    Name = from.appDevInfo.name,
                    Status = (ApplicationDto.AppStatus)from.appDevInfo.status,
                    Version = from.appDevInfo.version,
                    AppType = (ApplicationDto.MeapApplicationType)from.appDevInfo.appType,
                    Platform = Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma.ApplicationDto.ApplicationPlatform.Meap
                },
            };

            // The license is attached only when DIS supplied licenseInfo; its status is also cast
            // by numeric value.
            if (from.licenseInfo != null)
            {
                to.License = new Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma.LicenseDto
                {
                    Reqd = from.licenseInfo.licenseReqd,
                    Expiration = from.licenseInfo.expirationDate,
                    Status = (Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma.LicenseDto.LicenseStatus)from.licenseInfo.licenseStatus
                };
            }
            else
            {
                to.License = null;
            }

            return to;
        }

        /// <summary>
        /// Reset by CPCA protocol.
        /// </summary>
        /// <param name="addr">Target IP address.</param>
        /// <param name="snmpParams">SNMP settings.</param>
        /// <param name="cpcaCreds">User credentials for CPCA.</param>
        /// <param name="deviceId">Device ID for logging.</param>
        /// <param name="needConfirmResult">True:Need confirm reset result,False:don't confirm result</param>
        /// <returns>true:Header change require reset is successfull,False:Header change require reset is unsuccessdull</returns>
        /// <exception cref="DeviceCommunicationException">Device communication succeeded but failed.</exception>
        private static bool ResetByCPCA(
            IPAddress addr,
            SnmpParameters snmpParams,
            ICollection<CpcaCredentialDto> cpcaCreds,
            Guid deviceId,
            bool needConfirmResult = true)
        {
            // The support check runs before the credential check, so a device without the reset
            // operation reports CPCANotSupport even when no credentials were given.
            if (!Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Cpca.Device.HasOperation(addr, snmpParams.Timeout, snmpParams.Retries, CpcaResetID))
            {
                // Thrown as DeviceCommunicationException so that Reset's fallback logic can catch
                // it.
                throw new DeviceCommunicationException(DeviceCommunicationException.REASON.CPCANotSupport);
            }

            if (cpcaCreds == null || cpcaCreds.Count == 0)
            {
                // A null or empty credential collection is rejected before any reset attempt.
                throw new DeviceCommunicationException(DeviceCommunicationException.REASON.NoCPCAAuthInfo);
            }

            // needConfirmResult is forwarded, so whether the reset is confirmed is decided by the
            // caller of this method.
            return Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Cpca.Device.ResetWithUserAuth(addr, snmpParams, cpcaCreds, deviceId, needConfirmResult);
        }

        /// <summary>
        /// Reset by SNMP protocol.
        /// </summary>
        /// <param name="addr">Target IP address.</param>
        /// <param name="snmpParams">SNMP settings.</param>
        /// <param name="deviceId">Device ID for logging.</param>
        /// <param name="ignoreException">Ignore a exception for confirming result, when the value is true.</param>
        /// <returns>Result of the REST operation, True:Success,False:Unsuccess</returns>
        /// <exception cref="DeviceCommunicationException">Device communication succeeded but failed.</exception>
        private static bool ResetBySNMP(IPAddress addr, SnmpParameters snmpParams, Guid deviceId, bool ignoreException = false)
        {
            // A null write set raises NoSNMPAuthInfo, which on the non-E1 path makes Reset fall
            // back to CPCA.
            if (snmpParams == null)
            {
                throw new DeviceCommunicationException(DeviceCommunicationException.REASON.NoSNMPAuthInfo);
            }

            // ignoreException is forwarded to the SNMP helper, which controls how failures while
            // confirming the result are handled.
            return Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp.Device.Reset(addr, snmpParams, deviceId, ignoreException);
        }

        /// <summary>
        /// Reset printer.
        /// </summary>
        /// <param name="addr">Target IP address.</param>
        /// <param name="snmpParamsForRead">SNMP settings for read.</param>
        /// <param name="snmpParamsForWrite">SNMP settings for write.</param>
        /// <param name="cpcaCreds">User credentials for CPCA.</param>
        /// <param name="deviceId">Device ID for logging.</param>
        /// <returns>Result of the REST operation, True:Success,False:Unsuccess</returns>
        /// <exception cref="DeviceCommunicationException">Device communication succeeded but failed.</exception>
        public static bool Reset(
            IPAddress addr,
            SnmpParameters snmpParamsForRead,
            SnmpParameters snmpParamsForWrite,
            ICollection<CpcaCredentialDto> cpcaCreds,
            Guid deviceId = default(Guid))
        {
            // Any failure of the model check, including an exception, leaves this false, so the
            // device takes the non-E1 path.
            bool isE1Device = false;
            try
            {
                // The model check uses the read parameters; the write parameters are used only by
                // the SNMP reset itself.
                isE1Device = IsEfi(addr, snmpParamsForRead);
            }
            catch
            {
                // nop
            }

            if (isE1Device) // E1 Model
            {
                // On E1 models, CPCA resets first without confirmation. The && means the SNMP
                // reset runs only if CPCA returned true, and exceptions from either step
                // propagate.
                return ResetByCPCA(addr, snmpParamsForRead, cpcaCreds, deviceId, needConfirmResult: false)
                    && ResetBySNMP(addr, snmpParamsForWrite, deviceId, ignoreException: true);
            }
            else // E2 or later Model
            {
                try
                {
                    // Non-E1 models try the SNMP reset first with the write parameters.
                    return ResetBySNMP(addr, snmpParamsForWrite, deviceId);
                }
                catch (DeviceCommunicationException e1)
                {
                    s_logger.Warn(e1);

                    try
                    {
                        // CPCA is tried only after a DeviceCommunicationException; any other
                        // exception type from the SNMP attempt propagates unchanged.
                        return ResetByCPCA(addr, snmpParamsForRead, cpcaCreds, deviceId, needConfirmResult: true);
                    }
                    catch (DeviceCommunicationException e2)
                    {
                        s_logger.Warn(e2);

                        // The SNMP reason becomes the outer reason and the CPCA exception the
                        // inner one. Example: null write parameters and no CPCA credentials give
                        // an outer NoSNMPAuthInfo with an inner NoCPCAAuthInfo.
                        throw new DeviceCommunicationException(e1.Reason, e2);
                    }
                }
            }
        }

        /// <summary>
        /// Power off device.
        /// </summary>
        /// <param name="addr">Target IP address.</param>
        /// <param name="snmpParams">SNMP settings.</param>
        /// <returns>Result.</returns>
        /// <exception cref="DeviceCommunicationException">Device communication succeeded but failed.</exception>
        public static bool PowerOff(IPAddress addr, ICollection<SnmpParameters> snmpParams)
        {
            // Null or empty input fails before any network traffic, with the same reason code
            // Reset uses for missing SNMP settings.
            if (snmpParams == null || snmpParams.Count == 0)
            {
                throw new DeviceCommunicationException(DeviceCommunicationException.REASON.NoSNMPAuthInfo);
            }
            return Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp.Device.PowerOff(addr, snmpParams);
        }

        public static bool PowerOff(IPAddress addr, SnmpParameters snmpParam)
        {
            // Same early rejection as the collection overload, for a single null parameter set.
            if (snmpParam == null)
            {
                throw new DeviceCommunicationException(DeviceCommunicationException.REASON.NoSNMPAuthInfo);
            }
            return Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp.Device.PowerOff(addr, snmpParam);
        }

        /// <summary>
        /// Get the phisical address of the printer.
        /// </summary>
        /// <param name="addr">Target IP address.</param>
        /// <param name="snmpParams">SNMP settings.</param>
        /// <returns>the phisical address.</returns>
        public static PhysicalAddress GetMacAddress(IPAddress addr, ICollection<SnmpParameters> snmpParams)
        {
            // The SNMP helper chooses the parameter set; a null return means no MAC could be read.
            return Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp.Device.GetMacAddress(addr, snmpParams);
        }

        public static int GetVendorId(IPAddress addr, ICollection<SnmpParameters> snmpParams)
        {
            // Vendor id read with the parameter set that the helper selects from the collection.
            return Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp.Device.GetVendorId(addr, snmpParams);
        }

        public static int GetVendorId(IPAddress addr, SnmpParameters snmpParam)
        {
            // Vendor id read with exactly this parameter set.
            return Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp.Device.GetVendorId(addr, snmpParam);
        }

        /// <summary>
        /// Update device attribute.
        /// </summary>
        /// <param name="device">Device information to be updated</param>
        /// <param name="commSettings">SNMP settings.</param>
        /// <returns>Devices attribute and error status</returns>
        public static IEnumerable<KeyValuePair<String, ErrorStatus>> UpdateDeviceAttribute(DeviceDTO device, CommSettingsDTO commSettings)
        {
            // Looks up read-write credentials for the device id with the given timeout and
            // retries. The result is passed on without a null check and is used for both reading
            // and writing.
            SnmpParameters write = Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp.Device.GetValidSnmpParameters(device.DeviceId, DeviceAuthInfo.AccessPrivilege.ReadWrite, commSettings.Timeout, commSettings.Retries);
            return UpdateDeviceAttribute(device, write);
        }

        /// <summary>
        /// Update device attribute.
        /// </summary>
        /// <param name="device">Device information to be updated</param>
        /// <param name="write">SNMP parameter.</param>
        /// <returns>Devices attribute and error status</returns>
        public static IEnumerable<KeyValuePair<String, ErrorStatus>> UpdateDeviceAttribute(DeviceDTO device, SnmpParameters write)
        {
            // The same parameter set reads the current values and writes the new ones. The method
            // is an iterator, so nothing is read or written until the result is enumerated, and
            // each enumeration repeats the SNMP traffic.
            foreach (KeyValuePair<String, String> i in Device.GetModifyableAttributes(device, write))
            {
                // A write is made only when the stored name differs from what the device reports,
                // so an attribute that already matches yields no entry and the result may be
                // empty.
                if ("DeviceName" == i.Key && device.DeviceName != i.Value.ToString())
                {
                    yield return new KeyValuePair<String, ErrorStatus>(i.Key, Device.SetDeviceName(device.GetAddress(), device.DeviceName, write));
                }
                else if ("Location" == i.Key && device.Location != i.Value.ToString())
                {
                    // Same rule for the location: it is written only when the device's current
                    // value differs from the stored one.
                    yield return new KeyValuePair<String, ErrorStatus>(i.Key, Device.SetLocation(device.GetAddress(), device.Location, write));
                }
            }
        }

        public static PrinterPostDto RestoreDeviceAttribute(PrinterPostDto printer, DeviceDTO device)
        {
            // Overwrites the DTO's name and location with the stored device values and returns the
            // same instance, which the caller mutates in place.
            printer.DeviceName = device.DeviceName;
            printer.Location = device.Location;
            return printer;
        }

        public static IEnumerable<KeyValuePair<String, String>> GetModifyableAttributes(DeviceDTO device, SnmpParameters read)
        {
            // Iterator: each yield triggers its SNMP read only when enumeration reaches it, with
            // the name first and the location second.
            yield return new KeyValuePair<String, String>("DeviceName", Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp.Device.GetDeviceName(device.GetAddress(), read));
            yield return new KeyValuePair<String, String>("Location", Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp.Device.GetLocation(device.GetAddress(), read));
        }

        /// <summary>
        /// Set device name.
        /// </summary>
        /// <param name="addr">Target IP address.</param>
        /// <param name="deviceName">device name.</param>
        /// <param name="commSettings">SNMP settings.</param>
        /// <returns>Result.</returns>
        public static ErrorStatus SetDeviceName(Guid deviceId, IPAddress addr, String deviceName, CommSettingsDTO commSettings)
        {
            // Resolves read-write credentials for the device; null means none answered the write
            // request.
            SnmpParameters writeSnmpParams = Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp.Device.GetValidSnmpParameters(deviceId, DeviceAuthInfo.AccessPrivilege.ReadWrite, commSettings.Timeout, commSettings.Retries);
            if (writeSnmpParams == null)
            {
                Device.s_logger.Error("no responce to snmp write device name request from {0}/{1}.", deviceId, addr);
                // With no usable write credentials the device is never contacted, and
                // AuthorizationError is returned.
                return ErrorStatus.AuthorizationError;
            }
            return SetDeviceName(addr, deviceName, writeSnmpParams);
        }

        public static ErrorStatus SetDeviceName(IPAddress addr, String deviceName, SnmpParameters writeSnmpParams)
        {
            // The outcome is logged at Info level whether the write succeeded or not.
            ErrorStatus result = Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp.Device.SetDeviceName(addr, deviceName, writeSnmpParams);
            Device.s_logger.Info("update device name to {0}: {1}", deviceName, result);
            return result;
        }

        /// <summary>
        /// Set location value to Printer.
        /// </summary>
        /// <param name="addr">Target IP address.</param>
        /// <param name="location">Location.</param>
        /// <param name="commSettings">SNMP settings.</param>
        /// <returns>Result.</returns>
        public static ErrorStatus SetLocation(Guid deviceId, IPAddress addr, String location, CommSettingsDTO commSettings)
        {
            // Same read-write credential lookup as SetDeviceName, keyed by the device id.
            SnmpParameters writeSnmpParams = Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp.Device.GetValidSnmpParameters(deviceId, DeviceAuthInfo.AccessPrivilege.ReadWrite, commSettings.Timeout, commSettings.Retries);
            if (writeSnmpParams == null)
            {
                Device.s_logger.Error("no responce to snmp write location request from {0}/{1}.", deviceId, addr);
                // No usable write credentials, so AuthorizationError is returned without
                // attempting the write.
                return ErrorStatus.AuthorizationError;
            }
            return SetLocation(addr, location, writeSnmpParams);
        }

        /// <summary>
        /// Set location value to Printer.
        /// </summary>
        /// <param name="addr">Target IP address.</param>
        /// <param name="location">Location.</param>
        /// <param name="writeSnmpParams">SNMP parameter.</param>
        /// <returns>Result.</returns>
        public static ErrorStatus SetLocation(IPAddress addr, String location, SnmpParameters writeSnmpParams)
        {
            // The result is logged and returned unchanged, so error statuses reach the caller as
            // the helper produced them.
            ErrorStatus result = Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp.Device.SetLocation(addr, location, writeSnmpParams);
            Device.s_logger.Info("update device location to {0}: {1}", location, result);
            return result;
        }

        /// <summary>
        /// Get console display content.
        /// </summary>
        /// <param name="addr">Target IP address.</param>
        /// <param name="snmpParams">Snmp v3 parameter.</param>
        /// <returns>content.</returns>
        public static ICollection<String> GetConsoleDisplayContent(IPAddress addr, SnmpParameters snmpParams)
        {
            var content = Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp.Device.GetConsoleDisplayContent(addr, snmpParams);
            // A null from the helper becomes an empty list, so callers can enumerate the result
            // without a null check.
            return content != null ? content : new List<String>();
        }

        /// <summary>
        /// Get unit codes.
        /// </summary>
        /// <param name="addr">addr.</param>
        /// <param name="snmpParams">Snmp Parameters.</param>
        /// <returns>unit codes.</returns>
        public static ICollection<String> GetUnitCodes(IPAddress addr, ICollection<SnmpParameters> snmpParams)
        {
            // A null result is normalized to an empty list, the same as the single-set overload.
            var codes = Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp.Device.GetUnitCodes(addr, snmpParams);
            return codes != null ? codes : new List<String>();
        }

        /// <summary>
        /// Get unit codes.
        /// </summary>
        /// <param name="addr">addr.</param>
        /// <param name="snmpParams">Snmp Parameters.</param>
        /// <returns>unit codes.</returns>
        public static ICollection<String> GetUnitCodes(IPAddress addr, SnmpParameters snmpParams)
        {
            // This overload calls the helper's GetUnitCode, not GetUnitCodes, and also turns null
            // into an empty list.
            var codes = Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp.Device.GetUnitCode(addr, snmpParams);
            return codes != null ? codes : new List<String>();
        }

        /// <summary>
        /// Get web service information.
        /// </summary>
        /// <param name="addr">Target IP address.</param>
        /// <param name="snmpParams">Snmp v3 parameter.</param>
        /// <returns>webservice infomations.</returns>
        public static IDictionary<String, String> GetWebServiceInfo(IPAddress addr, ICollection<SnmpParameters> snmpParams)
        {
            // Lets the SNMP helper choose the parameter set for the web service query.
            return Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp.Device.GetWebServiceInfo(addr, snmpParams);
        }

        public static IDictionary<String, String> GetWebServiceInfo(IPAddress addr, SnmpParameters snmpParam)
        {
            // Queries web service information with exactly the given parameter set.
            return Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp.Device.GetWebServiceInfo(addr, snmpParam);
        }

        /// <summary>
        /// Get interpreter description.
        /// </summary>
        /// <param name="addr">Target IP address.</param>
        /// <param name="snmpParams">Snmp v3 parameter.</param>
        /// <returns>interpreter description.</returns>
        public static ICollection<String> GetInterpreterDescription(IPAddress addr, ICollection<SnmpParameters> snmpParams)
        {
            // Interpreter descriptions read with the parameter set the helper selects from the
            // collection.
            return Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp.Device.GetInterpreterDescription(addr, snmpParams);
        }

        public static ICollection<String> GetInterpreterDescription(IPAddress addr, SnmpParameters snmpParam)
        {
            return Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp.Device.GetInterpreterDescription(addr, snmpParam);
        }

        public static ICollection<InterpreterDto> GetInterpreters(IPAddress addr, ICollection<SnmpParameters> snmpParams)
        {
            // Interpreter DTOs read with a helper-selected set; unlike the unit code methods, a
            // null result is not replaced.
            return Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp.Device.GetInterpreters(addr, snmpParams);
        }

        public static ICollection<InterpreterDto> GetInterpreters(IPAddress addr, SnmpParameters snmpParam)
        {
            return Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp.Device.GetInterpreters(addr, snmpParam);
        }

        public static ICollection<Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma.HrStorageDto> GetStorages(IPAddress addr, ICollection<SnmpParameters> snmpParams)
        {
            // Storage entries are returned exactly as the helper produces them, with no null
            // normalization.
            return Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp.Device.GetStorages(addr, snmpParams);
        }

        public static ICollection<Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma.HrStorageDto> GetStorages(IPAddress addr, SnmpParameters snmpParam)
        {
            return Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp.Device.GetStorages(addr, snmpParam);
        }

        public static int GetConsoleCharset(IPAddress addr, SnmpParameters snmpParams)
        {
            // Returns the helper's console charset value unchanged.
            return Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp.Device.GetConsoleCharset(addr, snmpParams);
        }

        public static int GetGeneralCurrentCharset(IPAddress addr, SnmpParameters snmpParams)
        {
            // Returns the helper's general current charset value unchanged.
            return Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp.Device.GetGeneralCurrentCharset(addr, snmpParams);
        }

        /// <summary>
        /// Get product version.
        /// </summary>
        /// <param name="target">Target IP address.</param>
        /// <param name="snmpParams">SNMP parameter.</param>
        /// <param name="requestOid">Order Id of product verion.</param>
        /// <returns>product version.</returns>
        public static string GetProductVersion(IPAddress target, ICollection<SnmpParameters> snmpParams, RequestOid requestOid)
        {
            // The requestOid argument chooses which version value the helper reads.
            return Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp.Device.GetProductVersion(target, snmpParams, requestOid);
        }

        public static string GetProductVersion(IPAddress target, SnmpParameters snmpParam, RequestOid requestOid)
        {
            return Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp.Device.GetProductVersion(target, snmpParam, requestOid);
        }

        /// <summary>
        /// Check dvice model if E1 or not.
        /// </summary>
        /// <param name="target">Target IP address.</param>
        /// <param name="snmpParams">SNMP parameter.</param>
        /// <returns>True:E1 device,False:Not E1 device</returns>
        public static bool IsEfi(IPAddress target, ICollection<SnmpParameters> snmpParams)
        {
            // The same model check that Reset relies on; here its exceptions reach the caller
            // instead of being swallowed.
            return Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp.Device.IsEfi(target, snmpParams);
        }

        public static bool IsEfi(IPAddress target, SnmpParameters snmpParam)
        {
            return Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp.Device.IsEfi(target, snmpParam);
        }

        public static bool HasSds(IPAddress target, SnmpParameters snmpParam)
        {
            // Forwards to the SNMP helper with exactly this parameter set.
            return Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp.Device.HasSds(target, snmpParam);
        }
    }
}
