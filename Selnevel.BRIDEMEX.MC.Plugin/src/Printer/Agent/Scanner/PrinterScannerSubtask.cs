/*
 * Collects an inventory of one printer for a scan task. Go loads the device record and picks
 * read-only SNMP parameters with the owning PrinterScannerTask's communication settings. It then
 * checks that the MAC address reported by the device equals the stored one, so a different device
 * answering at the same address is rejected. After pushing stored attributes, it gathers
 * applications, options, firmware, interpreters, storage and printer details into a ScanResultDto.
 * When the simulation flag is on, a fixed sample result built from the stored record replaces all
 * device access.
 */
using Selnevel.PelneNex.Protocol.Snmp;
using Selnevel.PelneNex.Protocol.Snmp.Smop;
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.Commons.Flagger;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Scanner
{
    /// <summary>
    /// subtask of printer scanner to get device attribute via SNMP.
    /// </summary>
    public class PrinterScannerSubtask : SubtaskBase
    {
        /// <summary>
        /// Loaded at the start of Go; stays null if the lookup fails, which MakeResult tolerates.
        /// </summary>
        private DeviceDTO m_device;

        private string m_taskId;
        private string m_subTaskId;
        private static Logger s_logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Read only as a fallback when the firmware version query returns null.
        /// </summary>
        private static readonly RequestOid CanPdInfoProductVersion = new RequestOid("canPdInfoProductVersion", "1.3.6.1.4.1.1602.1.1.1.4.0", null, null);

        /// <summary>
        /// Gets device attribute via SNMP.
        /// </summary>
        /// <param name="i_subtask">The subtask.</param>
        /// <returns>SubtaskResult.</returns>
        public override SubtaskResult Go(Subtask i_subtask)
        {
            // Task and subtask ids are set before the device lookup, so the failure results
            // below carry them too.
            m_taskId = i_subtask.TaskId;
            m_subTaskId = i_subtask.SubtaskId;
            try
            {
                // A Guid.Parse failure also lands in this catch, so a malformed target gives the
                // same get-device error as a failed lookup.
                m_device = RouterAPIFacade.GetDevice(Guid.Parse(i_subtask.Target));
            }
            catch (Exception e)
            {
                s_logger.Error(e, "Failed to get device");
                return MakeResult(SubtaskResult.StatusCode.Failed, SubtaskErrorStr.GetDeviceErrorStr);
            }

            // A lookup that returns null instead of throwing gets the same failure result.
            if (m_device == null)
            {
                s_logger.Error("Failed to get device");
                return MakeResult(SubtaskResult.StatusCode.Failed, SubtaskErrorStr.GetDeviceErrorStr);
            }

            s_logger.Info("start subtask: {0}", m_subTaskId);
            // TaskBase is cast to PrinterScannerTask to reach its CommSettings, which BeginScan
            // and GoDirect assign before they enqueue subtasks.
            var settings = ((PrinterScannerTask)TaskBase).CommSettings;
            var ipAddress = m_device.GetAddress();

            if (Flagger.IsEnabled("simulation")) //for simulation
            {
                // A random pause of 200 to 499 ms stands in for device latency, and each call
                // seeds its own Random from a new Guid.
                Thread.Sleep(new Random(Guid.NewGuid().GetHashCode()).Next(200, 500));
                return MakeResult(SubtaskResult.StatusCode.Success, MakeSimulation());
            }

            SnmpParameters snmpParameters;
            try
            {
                // Only a timeout is handled here; other exceptions from this call propagate out of
                // Go.
                snmpParameters = Commons.Snmp.Device.GetSnmpParameters(m_device.DeviceId, DeviceAuthInfoDto.AccessPrivilege.ReadOnly, settings.Timeout, settings.Retries);
            }
            catch (DeviceCommunicationException ex) when (ex.Reason == DeviceCommunicationException.REASON.Timeout)
            {
                s_logger.Info("no responce to snmp request from {0}/{1}.", m_device.DeviceId, ipAddress);
                return MakeResult(SubtaskResult.StatusCode.Failed, SubtaskErrorStr.GetDeviceCommunicationExceptionDescription("timeout"));
            }

            // Failure to read either value ends the subtask before any attribute is written.
            if (!Device.GetMacAndSerial(ipAddress, snmpParameters, out var macAddress, out var serial))
            {
                s_logger.Info("failed to get mac/serial from {0}/{1}.", m_device.DeviceId, ipAddress);
                return MakeResult(SubtaskResult.StatusCode.Failed, SubtaskErrorStr.GetMacSerialErrorStr);
            }

            // Checked before UpdatePrinterAttribute, so stored attributes are only written to a
            // device whose MAC matches the record.
            if (!macAddress.Equals(m_device.PhysicalAddress))
            {
                s_logger.Warn("mac mismatch {0} expected but {1} for {2}/{3}", m_device.PhysicalAddress, macAddress, m_device.DeviceId, ipAddress);
                return MakeResult(SubtaskResult.StatusCode.Failed, SubtaskErrorStr.MismatchMacAddrErrorStr);
            }

            s_logger.Info("start update printer attributes.");
            // Errors here are logged and ignored, so the scan continues even if the attribute push
            // fails.
            UpdatePrinterAttribute(m_device, settings);

            s_logger.Info("start scan printer.");
            var apps = Device.GetInstalledApplication(ipAddress, m_device.DeviceId);

            var options = Device.GetDeviceOptions(ipAddress, snmpParameters);

            // Timeout is multiplied by 1000 for this call, unlike the SNMP calls, which take it as
            // is; this call also does not use the SNMP parameters.
            var firmwares = Device.GetVersionInfo(ipAddress, settings.Timeout * 1000, settings.Retries);

            var interpreters = Device.GetInterpreters(ipAddress, snmpParameters);

            var storages = Device.GetStorages(ipAddress, snmpParameters);

            // The vendor id selects a private MIB setting loaded by the task; an unknown vendor
            // yields null, and GetPrinter is still called with it.
            int vendorId = Device.GetVendorId(ipAddress, snmpParameters);

            var privateMibSetting = ((PrinterScannerTask)TaskBase).GetPrivateMibSetting(vendorId);

            var printer = Device.GetPrinter(ipAddress, snmpParameters, privateMibSetting);
            if (printer != null)
            {
                // Only a non-null printer is merged with the stored device record.
                printer = Device.RestoreDeviceAttribute(printer, m_device);
            }

            // When the version query gives nothing, a single Main entry is built from the product
            // version; if that read also returns null, Firmwares stays null in the result.
            if (firmwares == null)
            {
                var productVersion = Device.GetProductVersion(ipAddress, snmpParameters, CanPdInfoProductVersion);
                if (productVersion != null)
                {
                    firmwares = new List<FirmwareDto>()
                    {
                        new FirmwareDto() { Type = FirmwareType.Main, Version = productVersion }
                    };
                }
            }

            // Printer and Firmwares can be null here, as traced above.
            return MakeResult(SubtaskResult.StatusCode.Success, new ScanResultDto()
            {
                Applications = apps,
                Options = options,
                Firmwares = firmwares,
                Interpreters = interpreters,
                Storages = storages,
                Printer = printer
            });
        }

        /// <summary>
        /// Updates printer attribute.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="commSettings">The comm settings.</param>
        private void UpdatePrinterAttribute(DeviceDTO device, CommSettingsDTO commSettings)
        {
            try
            {
                // Every exception is caught and only a warning is logged, without the exception
                // detail.
                Device.UpdateDeviceAttribute(device, commSettings);
            }
            catch (Exception)
            {
                s_logger.Warn("failed to updte printer attributes.");
            }
        }

        /// <summary>
        /// Resetmakes the result.
        /// </summary>
        /// <param name="statusCode">The status code.</param>
        /// <param name="result">The result.</param>
        /// <returns>SubtaskResult.</returns>
        private SubtaskResult MakeResult(SubtaskResult.StatusCode statusCode, object result)
        {
            // m_device is null when the lookup failed, so Target is then null.
            return new SubtaskResult()
            {
                TaskId = m_taskId,
                SubtaskId = m_subTaskId,
                Target = m_device?.DeviceId.ToString(),
                Status = statusCode,
                Result = result
            };
        }

        /// <summary>
        /// Builds the simulated result from the stored record plus fixed sample data; it reads
        /// m_device, so it must run only after the null check in Go.
        /// </summary>
        private ScanResultDto MakeSimulation()
        {
            // Identity fields are copied from the stored record so the simulated printer matches
            // the device; speed, speed unit and color count are fixed values.
            PrinterPostDto printer = new PrinterPostDto()
            {
                DeviceId = m_device.DeviceId,
                DeviceType = m_device.DeviceType,
                DeviceName = m_device.DeviceName,
                GatewayAddress = m_device.GatewayAddress,
                Hostname = m_device.Hostname,
                IPv4Address = m_device.IPv4Address,
                IPv6Address = m_device.IPv6Address,
                Manufacturer = m_device.Manufacturer,
                PhysicalAddress = m_device.PhysicalAddress,
                ProductName = m_device.ProductName,
                SubnetMask = m_device.SubnetMask,
                SerialNumber = m_device.SerialNumber,
                MediaPathMaxSpeed = 4800,
                MediaPathMaxSpeedPrintUnit = PrinterDto.MaxSpeedPrintUnit.SheetsPerHour,
                NumOfColors = 4,
            };
            
            // Four sample applications with fixed ids, versions, states and installed licenses.
            var applications = new[]
            {
                new InstalledApplication()
                {
                    Application = new ApplicationDto()
                    {
                        Id = "4af4d4ce-0115-1000-9c36-00e000c4ae6f",
                        Name = "Single Sign-On H",
                        Version = "2.12.2.0",
                        Status = ApplicationDto.AppStatus.Started,
                        AppType = ApplicationDto.MeapApplicationType.Normal,
                    },
                    License = new LicenseDto()
                    {
                        Status = LicenseDto.LicenseStatus.Installed,
                        Reqd = true,
                        Expiration = null
                    }
                },
                new InstalledApplication()
                {
                    Application = new ApplicationDto()
                    {
                        Id = "ec007375-012a-1000-8757-00e000c4ae6f",
                        Name = "USBDriver_FeliCaMIFARE",
                        Version = "1.3.0",
                        Status = ApplicationDto.AppStatus.Stopped,
                        AppType = ApplicationDto.MeapApplicationType.Normal,
                    },
                    License = new LicenseDto()
                    {
                        Status = LicenseDto.LicenseStatus.Installed,
                        Reqd = true,
                        Expiration = null
                    }
                },
                new InstalledApplication()
                {
                    Application = new ApplicationDto()
                    {
                        Id = "7769327a-0121-1000-86c3-00e000c4ae6f",
                        Name = "Anyplace Print for MEAP ADVANCE",
                        Version = "1.5.0",
                        Status = ApplicationDto.AppStatus.Stopped,
                        AppType = ApplicationDto.MeapApplicationType.Normal,
                    },
                    License = new LicenseDto()
                    {
                        Status = LicenseDto.LicenseStatus.Installed,
                        Reqd = true,
                        Expiration = null
                    }
                },
                new InstalledApplication()
                {
                    Application = new ApplicationDto()
                    {
                        Id = "c6b78400-9a49-45a7-a08e-9aa393e62287",
                        Name = "Service Management Service",
                        Version = "2.12.1.1",
                        Status = ApplicationDto.AppStatus.Stopped,
                        AppType = ApplicationDto.MeapApplicationType.Normal,
                    },
                    License = new LicenseDto()
                    {
                        Status = LicenseDto.LicenseStatus.Installed,
                        Reqd = true,
                        Expiration = null
                    }
                }

            };

            // Five fixed firmware entries, two of them with Type Main.
            var firmwares = new[]
            {
                new FirmwareDto()
                {
                    Type = FirmwareType.Main,
                    Name = "",
                    Localize = "00.00",
                    Version = "58.02",
                    Revision = "00.00"
                },
                new FirmwareDto()
                {
                    Type = FirmwareType.Print,
                    Name = "",
                    Localize = "00.00",
                    Version = "18.02",
                    Revision = "00.00"
                },
                new FirmwareDto()
                {
                    Type = FirmwareType.Main,
                    Name = "",
                    Localize = "00.00",
                    Version = "23.02",
                    Revision = "00.00"
                },
                new FirmwareDto()
                {
                    Type = FirmwareType.Other,
                    Name = "",
                    Localize = "00.00",
                    Version = "00.00",
                    Revision = "00.00"
                },
                new FirmwareDto()
                {
                    Type = FirmwareType.Other,
                    Name = "",
                    Localize = "00.00",
                    Version = "22.01",
                    Revision = "00.00"
                },
            };

            // Five option units with fixed numeric types and locations.
            var options = new[]
            {
                new OptionUnitDto()
                {
                    OptionUnitType = 3,
                    OptionUnitDescription = "Selnevel Super G3 FAX Line-1",
                    OptionUnitLocation = 3
                },
                new OptionUnitDto()
                {
                    OptionUnitType = 20,
                    OptionUnitDescription = "Selnevel Cassette Feeding Unit-AD2",
                    OptionUnitLocation = 4
                },
                new OptionUnitDto()
                {
                    OptionUnitType = 18,
                    OptionUnitDescription = "Selnevel Booklet Finisher-J1",
                    OptionUnitLocation = 4
                },
                new OptionUnitDto()
                {
                    OptionUnitType = 25,
                    OptionUnitDescription = "Selnevel Send Function",
                    OptionUnitLocation = 3
                },
                new OptionUnitDto()
                {
                    OptionUnitType = 13,
                    OptionUnitDescription = "Selnevel Encrypted PDF Function",
                    OptionUnitLocation = 3
                }
            };

            // Interpreters and Storages are left unset in the simulated result.
            return new ScanResultDto()
            {
                Printer = printer,
                Applications = applications,
                Firmwares = firmwares,
                Options = options
            };
        }
    }
}
