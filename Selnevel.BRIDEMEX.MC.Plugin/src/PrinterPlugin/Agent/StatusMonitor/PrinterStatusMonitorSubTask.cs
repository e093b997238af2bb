/*
 * Polls one managed printer for its status and turns the outcome into a subtask result. Go loads
 * the target device through the router API, reads SNMP parameters and the address, and checks that
 * the device answers with the MAC address on record. It then collects status from the first
 * registered status getter that claims the device, or else from a fixed SNMP get-and-walk request
 * whose rows the Make* helpers map into DTOs. Only a failure to load the device gives a Failed
 * result; unreachable or mismatched printers come back as Success carrying Noresponse or Unknown.
 * MakeResult and MakeSimulation read the task, subtask and device that Go stores, so Go must set
 * them first in each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.RegularExpressions;

using NLog;

using Selnevel.PelneNex.Protocol.Snmp.Smop;

using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.Commons.Flagger;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.MCAgent;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Iana;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.StatusMonitor;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;

using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;

using Snmp = Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp;
using Cpca = Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Cpca;


namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Agent.StatusMonitor
{
	/// <summary>
	/// The instance fields hold state for one call of Go, and the helpers that read them depend on
	/// Go having set them earlier in that same call.
	/// </summary>
	public class PrinterStatusMonitorSubTask : SubtaskBase
	{
		private static Logger s_logger = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Parsed from the subtask at the start of Go and copied back as strings into every result
		/// that MakeResult builds.
		/// </summary>
		private Guid m_taskId;
		private Guid m_subtaskId;

		/// <summary>
		/// Set by Go from the router lookup. While it is null, MakeResult leaves the result's
		/// Target null.
		/// </summary>
		private DeviceDTO m_device;

		/// <summary>
		/// The checks run in a fixed order: device lookup, simulation flag, SNMP parameters,
		/// address, then MAC. Go returns at the first one that fails, so each later step can rely
		/// on the values before it being non-null.
		/// </summary>
		public override SubtaskResult Go(Subtask i_subtask)
		{
			s_logger.Info("start subtask: {0}", i_subtask.Target);
			// Guid.Parse throws on a malformed id. These calls sit outside any try, so that
			// exception leaves Go instead of becoming a Failed result.
			m_taskId = Guid.Parse(i_subtask.TaskId);
			m_subtaskId = Guid.Parse(i_subtask.SubtaskId);

			// Starts as Unknown, so the early Failed results carry a status that says nothing was
			// read from the device.
			var printerStatus = new PrinterStatusDto
			{
				Status = DevStatus.Unknown
			};

			try
			{
				// Target holds the device id as a Guid string. Any exception from the parse or the
				// lookup becomes a Failed result.
				m_device = RouterAPIFacade.GetDevice(Guid.Parse(i_subtask.Target));
			}
			catch (Exception ex)
			{
				s_logger.Error(ex, "Failed to get device");
				return MakeResult(SubtaskResult.StatusCode.Failed, CreateDeviceStatusDTO(printerStatus));
			}

			// A lookup that returns no device is also reported as Failed, with the same Unknown
			// status.
			if (m_device == null)
			{
				s_logger.Error("Failed to get device");
				return MakeResult(SubtaskResult.StatusCode.Failed, CreateDeviceStatusDTO(printerStatus));
			}

			// With the simulation flag on, no SNMP traffic is sent. After a random pause of 200 to
			// 599 ms, MakeSimulation's fixed data is returned. Seeding from a fresh GUID's hash
			// gives Random instances created at the same moment different sequences.
			if (Flagger.IsEnabled("simulation"))
			{
				System.Threading.Thread.Sleep(new Random(Guid.NewGuid().GetHashCode()).Next(200, 600));
				return MakeSimulation();
			}

			s_logger.Trace("{0} is {1} {2}", m_device.DeviceId, m_device.ProductName, m_device.DeviceName);

			// The owning task's DefaultSettings supply the timeout and retry counts used by every
			// SNMP and service-call read below.
			var parameters = (((PrinterStatusMonitorTask)TaskBase).DefaultSettings as DefaultSettings);

			SnmpParameters snmpParam;
			try
			{
				// Only a DeviceCommunicationException whose reason is Timeout becomes Noresponse
				// here. Any other exception from this call leaves Go.
				snmpParam = Snmp.Device.GetSnmpParameters(m_device.DeviceId, DeviceAuthInfoDto.AccessPrivilege.ReadOnly,
					parameters.CommSettings.Timeout, parameters.CommSettings.Retries);
			}
			catch (DeviceCommunicationException e) when (e.Reason == DeviceCommunicationException.REASON.Timeout)
			{
				s_logger.Info("no snmp parameter for {0}.", m_device.DeviceId);
				return MakeResult(SubtaskResult.StatusCode.Success, CreateDeviceStatusDTO(
					new PrinterStatusDto { Status = DevStatus.Noresponse }));
			}
			s_logger.Trace("got snmp param for {0}", m_device.DeviceId);

			// A device with no usable address cannot be polled, so it is reported as Noresponse
			// with a Success code rather than as a failed subtask.
			var deviceAddr = m_device.GetAddress();
			if (deviceAddr == null)
			{
				s_logger.Error("no ip address is set for {0}.", m_device.DeviceId);
				return MakeResult(SubtaskResult.StatusCode.Success, CreateDeviceStatusDTO(
					new PrinterStatusDto { Status = DevStatus.Noresponse }));
			}
			s_logger.Trace("address of {0} is {1}", m_device.ProductName, deviceAddr.ToString());

			// The MAC read over SNMP confirms that the host at this address is still the device on
			// record.
			PhysicalAddress mac;
			try
			{
				// Only TimeoutException is caught. A null MAC, meaning no address could be read,
				// is handled separately just below, also as Noresponse.
				mac = Device.GetMacAddress(deviceAddr, new[] { snmpParam });
			}
			catch (TimeoutException)
			{
				s_logger.Info("snmp timeout from {0}/{1}.", m_device.DeviceId, deviceAddr);
				return MakeResult(SubtaskResult.StatusCode.Success, CreateDeviceStatusDTO(
					new PrinterStatusDto { Status = DevStatus.Noresponse }));
			}

			if (mac == null)
			{
				s_logger.Info("failed to get mac/serial from {0}/{1}.", m_device.DeviceId, deviceAddr);
				return MakeResult(SubtaskResult.StatusCode.Success, CreateDeviceStatusDTO(
					new PrinterStatusDto { Status = DevStatus.Noresponse }));
			}

			// A different MAC means another device now answers at this address. That device is
			// registered through DiscoverPrinter, and this one is reported as Noresponse.
			// PhysicalAddress.Equals compares the bytes, and a null recorded address never
			// matches.
			if (!mac.Equals(m_device.PhysicalAddress))
			{
				s_logger.Warn("mac mismatch {0} expected but {1} for {2}/{3}",
					m_device.PhysicalAddress, mac, m_device.DeviceId, deviceAddr);

				DiscoverPrinter(snmpParam, mac);
				return MakeResult(SubtaskResult.StatusCode.Success, CreateDeviceStatusDTO(
						new PrinterStatusDto() { Status = DevStatus.Noresponse }));
			}
			s_logger.Trace("ready to retrive status from {0}/{1}", mac, m_device.DeviceId, deviceAddr);

			try
			{
				// GetStatus either hands off to a matching status getter or sends the generic SNMP
				// request. A failed request surfaces as a SocketException and is caught below.
				var status = GetStatus(m_device, deviceAddr, snmpParam);

				// further status
				status.ConsoleDisplayContents = Device.GetConsoleDisplayContent(deviceAddr, snmpParam);
				// The timeout setting is multiplied by 1000 for this call, so 5 becomes 5000,
				// while the SNMP calls receive it unscaled.
				status.ServiceCall = Cpca.Device.GetServiceCallInfo(deviceAddr, parameters.CommSettings.Timeout * 1000,
					parameters.CommSettings.Retries);
				status.UnitCodes = Device.GetUnitCodes(deviceAddr, snmpParam);

				// Descriptions arrive as raw data in the device's current IANA character set. Each
				// one is decoded into the Prt/Fin description field, and the raw field is left in
				// place. The generic path always supplies these lists, which are empty when a walk
				// returned nothing.
				int currentCharSet = Device.GetGeneralCurrentCharset(deviceAddr, snmpParam);
				foreach (var m in status.Supplies)
				{
					m.PrtMarkerSuppliesDescription = currentCharSet.IanaToUtf8(m.MarkerSuppliesDescription);
				}
				foreach (var a in status.Alerts)
				{
					a.PrtAlertDescription = currentCharSet.IanaToUtf8(a.AlertDescription);
				}
				foreach (var f in status.FinSupplies)
				{
					f.FinSupplyDescription = currentCharSet.IanaToUtf8(f.SupplyDescription);
				}

				// The power state is set to Up only after every read above has succeeded. Any
				// exception skips this call.
				RouterAPIFacade.SetDevicePowerState(m_device.DeviceId, DevStatus.Up);

				var ret = CreateDeviceStatusDTO(status);
				s_logger.Debug("rx status from {0}({1})", m_device.DeviceId, m_device.IPv4Address ?? m_device.IPv6Address);
				return MakeResult(SubtaskResult.StatusCode.Success, ret);
			}
			catch(Exception ex)
			{
				// Any failure while collecting status, including the SocketException from
				// GetStatus, gives Unknown with a Success code. Only the exception message is
				// logged at warning level.
				s_logger.Warn("exception while retrieving status from {0}: {1}", m_device.DeviceId, ex.Message);
				s_logger.Trace(ex.InnerException);
				return MakeResult(SubtaskResult.StatusCode.Success, CreateDeviceStatusDTO(
					new PrinterStatusDto() { Status = DevStatus.Unknown }));
			}
		}

		/// <summary>
		/// Every result Go returns passes through here. The status is serialized to JSON and tagged
		/// with the Printer mixer and the current UTC time.
		/// </summary>
		private DeviceStatusDTO CreateDeviceStatusDTO(PrinterStatusDto dto)
		{
			return new DeviceStatusDTO
			{
				Mixer = "Printer",
				ReceivedDate = DateTime.UtcNow,
				StatusJson = Newtonsoft.Json.JsonConvert.SerializeObject(dto)
			};
		}

		/// <summary>
		/// Registers the device that now answers at the stored address. It reads the vendor id,
		/// picks the private MIB setting for that vendor, reads the full printer record, and sends
		/// the record and each of its credentials to the router.
		/// </summary>
		private void DiscoverPrinter(SnmpParameters snmpParam, PhysicalAddress mac)
		{
			// This is the same address Go used, read again from the stored device. If any printer
			// the task already lists at this address has the new MAC, nothing is sent, so repeated
			// mismatches do not register it again.
			var addr = m_device.GetAddress();

			// check spam on cold boot we may have duplicated message here 
			if (((PrinterStatusMonitorTask)TaskBase).GetPrintersWithAddress(addr).Any(p => mac.Equals(p.PhysicalAddress)))
				return;

			SnmpParameters[] spm = { snmpParam };
			var vendorId = Device.GetVendorId(addr, spm);
			var setting = ((PrinterStatusMonitorTask)TaskBase).GetPrivateMibSetting(vendorId);

			var postDto = Device.GetPrinter(addr, spm, setting);
			// UpdateDevice receives the record cast to PrinterDto, while the credentials are read
			// from postDto directly.
			var printer = postDto as PrinterDto;
			RouterAPIFacade.UpdateDevice("Printer", printer);

			foreach (var c in postDto.Credentials)
			{
				RouterAPIFacade.SetDeviceCredential(c);
			}
		}

		/// <summary>
		/// Asks the registered status getters in the factory's name order. The first one whose
		/// Match accepts the device supplies the status, and the rest are not tried. If none
		/// matches, the fixed PrtAlertsMIBs request is sent, mapped by MakeStatusFromSmopResponse,
		/// and then passed through the manufacturer adjustment.
		/// </summary>
		private static PrinterStatusDto GetStatus(DeviceDTO i_device, IPAddress i_addr, SnmpParameters i_params)
		{
			foreach (var name in s_statusGetterFactory.Names)
			{
				var factory = s_statusGetterFactory.Create(name);

				if (factory.Match(i_device, i_addr, i_params))
					return factory.GetStatus(i_addr, i_params);
			}

			var req = SmopRequest.Parse(PrtAlertsMIBs);
			try
			{
				// .Result blocks until the async request finishes and wraps any failure in an
				// AggregateException. That is rethrown as a plain SocketException so that Go
				// reports Unknown; the original exception is not kept.
				var response = req.GetAllResponseAsync(i_addr, i_params, null).Result;
				return AdjustStatusForSelnevel(i_device, MakeStatusFromSmopResponse(response));
			}
			catch (AggregateException)
			{
				throw new SocketException();
			}
		}

		/// <summary>
		/// For a device whose Manufacturer matches the fixed name case-insensitively, supply values
		/// are rewritten; other devices are returned unchanged. A level of -1 or -2 becomes -3
		/// unless a critical marker-supplies alert points at that supply's index, and percent-unit
		/// supplies get a max capacity of 100. For example, supply 2 at level -2 ends at -3, but
		/// stays -2 if an alert with severity 3, group 11 and group index 2 exists.
		/// </summary>
		private static PrinterStatusDto AdjustStatusForSelnevel(DeviceDTO device, PrinterStatusDto status)
		{
			if (!device.Manufacturer.Equals("selnevel", StringComparison.InvariantCultureIgnoreCase))
				return status;

			// This is a deferred LINQ query, so it is re-evaluated for each supply in the loop
			// below. It yields the group index of every critical marker-supplies alert.
			var criticalSupplyAlerts = (from a in status.Alerts
										where a.PrtAlertSeverityLevel == PrtAlertSeverityLevel_Critical
										&& a.PrtAlertGroup == PrtAlertGroup_MarkerSupplies
										select a.PrtAlertGroupIndex);

			foreach (var supply in status.Supplies)
			{
				if (!criticalSupplyAlerts.Contains(supply.PrtMarkerSuppliesIndex))
				{
					if ((supply.PrtMarkerSuppliesLevel == -1) || // 0 breaks php status patch for tonner
						(supply.PrtMarkerSuppliesLevel == -2))
						supply.PrtMarkerSuppliesLevel = -3;
				}
				if (supply.PrtMarkerSuppliesSupplyUnit == PrtMarkerSuppliesSupplyUnit_Percent)
					supply.PrtMarkerSuppliesMaxCapacity = 100;
			}

			return status;
		}

		/// <summary>
		/// Copies the ids that Go saved into the result. Target is null when no device was loaded.
		/// </summary>
		private SubtaskResult MakeResult(SubtaskResult.StatusCode i_code, DeviceStatusDTO i_status)
		{
			SubtaskResult result = new SubtaskResult();
			result.TaskId = m_taskId.ToString();
			result.SubtaskId = m_subtaskId.ToString();
			result.Target = m_device?.DeviceId.ToString();
			result.Status = i_code;
			result.Result = i_status;
			return result;
		}

		/// <summary>
		/// Unboxing needs the exact type. A boxed uint is returned as is, and a boxed int is
		/// reinterpreted bit for bit in the default unchecked context, so -1 becomes 4294967295.
		/// Any other boxed type throws InvalidCastException twice and gives 0.
		/// </summary>
		private static uint GetUInt32FromObject(object value)
		{
			try
			{
				return (UInt32)value;
			}
			catch (InvalidCastException)
			{
				try
				{
					return (UInt32)((Int32)value);
				}
				catch
				{

				}
			}
			return ((UInt32)0);
		}

		/// <summary>
		/// Builds an Up status from the fixed request. Each scalar is 0 when its OID is missing,
		/// and each walk becomes a list with one DTO per row, or an empty list when the walk is
		/// absent. sysUpTime is read before the alerts because each alert's Duration is measured
		/// against it.
		/// </summary>
		internal static PrinterStatusDto MakeStatusFromSmopResponse(SmopResponse response)
		{
			var stt = new PrinterStatusDto { Status = DevStatus.Up };

			var oid = response.GetOid("prtMarkerCounterUnit");
			// Unlike the life count, these direct casts need the value to be boxed as exactly that
			// type, and any other type throws InvalidCastException.
			stt.PrtMarkerCounterUnit = (oid == null) ? 0 : (int)oid.GetValue();

			oid = response.GetOid("prtMarkerLifeCount");
			stt.PrtMarkerLifeCount = (oid == null) ? 0 : GetUInt32FromObject(oid.GetValue());

			oid = response.GetOid("sysUpTime");
			stt.SysUpTime = (oid == null) ? 0 : (uint)oid.GetValue();

			// walk?.Walk is null when the walk is missing, and ?? then supplies an empty list.
			// Each element of Walk is the array of column values for one table row.
			var walk = response.GetWalk("alerts");
			stt.Alerts = walk?.Walk
				.Aggregate(new List<AlertDto>(), (a, w) =>
				{
					a.Add(MakeAlert(w, stt.SysUpTime));
					return a;
				}) ?? new List<AlertDto>();

			walk = response.GetWalk("inputs");
			stt.Inputs = walk?.Walk
				.Aggregate(new List<InputDto>(), (a, w) =>
				{
					a.Add(MakeInput(w));
					return a;
				}) ?? new List<InputDto>();

			walk = response.GetWalk("supplies");
			stt.Supplies = walk?.Walk
				.Aggregate(new List<MarkerSuppliesDto>(), (a, w) =>
				{
					a.Add(MakeMarkerSupplies(w));
					return a;
				}) ?? new List<MarkerSuppliesDto>();

			walk = response.GetWalk("colorants");
			stt.Colors = walk?.Walk
				.Aggregate(new List<ColorantDto>(), (a, w) =>
				{
					a.Add(MakeColorant(w));
					return a;
				}) ?? new List<ColorantDto>(); ;

			walk = response.GetWalk("finSupply");
			stt.FinSupplies = walk?.Walk
				.Aggregate(new List<FinisherSupplyDto>(), (a, w) =>
				{
					a.Add(MakeFinSupply(w));
					return a;
				}) ?? new List<FinisherSupplyDto>(); ;

			return stt;
		}

		/// <summary>
		/// Fills one alert from a row's column values by name. Columns missing from the row keep
		/// their default values, and names not listed are ignored.
		/// </summary>
		internal static AlertDto MakeAlert(ResponseOid[] oids, uint sysUpTime)
		{
			var a = new AlertDto();

			foreach (var o in oids)
			{
				switch (o.Name)
				{
					case "prtAlertSeverityLevel":
						a.PrtAlertSeverityLevel = (int)o.GetValue();
						break;
					case "prtAlertTrainingLevel":
						a.PrtAlertTrainingLevel = (int)o.GetValue();
						break;
					case "prtAlertGroup":
						a.PrtAlertGroup = (int)o.GetValue();
						break;
					case "prtAlertGroupIndex":
						a.PrtAlertGroupIndex = (int)o.GetValue();
						break;
					case "prtAlertLocation":
						a.PrtAlertLocation = (int)o.GetValue();
						break;
					case "prtAlertCode":
						a.PrtAlertCode = (int)o.GetValue();
						break;
					case "prtAlertDescription":
						a.AlertDescription = o.Data;
						break;
					// Duration is sysUpTime minus the alert's timestamp, both in the agent's
					// uptime ticks, and is 0 when the alert time is not earlier. For example,
					// sysUpTime 50000 and alert time 42000 give 8000.
					case "prtAlertTime":
						try
						{
							uint t = (uint)o.GetValue();
							a.Duration = (sysUpTime > t) ? (uint)(sysUpTime - t) : 0;
						}
						catch
						{
							// If the value is not a boxed uint and the row reports Type 2, it is
							// read as a signed int and reinterpreted. A zero time then counts as
							// no duration. Any other type gives Duration 0.
							if (o.Type == 2)
							{
								uint t = (uint)(int)o.GetValue();
								a.Duration = ((t > 0) && (sysUpTime > t)) ? (uint)(sysUpTime - t) : 0;
							}
							else
							{
								a.Duration = 0;
							}
						}
						break;
				}
			}

			return a;
		}

		/// <summary>
		/// Fills one input row by column name. The input's index is the last OID component of the
		/// prtInputType value, so an OID ending in .1.3 gives index 3, and a row without that
		/// column keeps index 0.
		/// </summary>
		internal static InputDto MakeInput(ResponseOid[] oids)
		{
			var status = new InputDto();

			foreach (var o in oids)
			{
				switch (o.Name)
				{
					case "prtInputType":
						// Int32.Parse throws FormatException if the last OID component is not
						// numeric, and that exception leaves the mapping.
						status.PrtInputIndex = Int32.Parse(o.Oid.Split('.').Last());
						status.PrtInputType = (int)o.GetValue();
						break;
					case "prtInputDimUnit":
						status.PrtInputDimUnit = (int)o.GetValue();
						break;
					case "prtInputMediaDimFeedDirDeclared":
						status.PrtInputMediaDimFeedDirDeclared = (int)o.GetValue();
						break;
					case "prtInputMediaDimXFeedDirDeclared":
						status.PrtInputMediaDimXFeedDirDeclared = (int)o.GetValue();
						break;
					case "prtInputMediaDimFeedDirChosen":
						status.PrtInputMediaDimFeedDirChosen = (int)o.GetValue();
						break;
					case "prtInputMediaDimXFeedDirChosen":
						status.PrtInputMediaDimXFeedDirChosen = (int)o.GetValue();
						break;
					case "prtInputCapacityUnit":
						status.PrtInputCapacityUnit = (int)o.GetValue();
						break;
					case "prtInputMaxCapacity":
						status.PrtInputMaxCapacity = (int)o.GetValue();
						break;
					case "prtInputCurrentLevel":
						status.PrtInputCurrentLevel = (int)o.GetValue();
						break;
					case "prtInputStatus":
						status.PrtInputStatus = (int)o.GetValue();
						break;
					case "prtInputName":
						// The name is decoded with GetValueAsString. Descriptions elsewhere keep
						// the raw Data so that Go can decode them with the device's charset.
						status.PrtInputName = o.GetValueAsString();
						break;
				}
			}

			return status;
		}

		/// <summary>
		/// Follows the same by-name pattern as MakeInput. The description is kept raw in
		/// MarkerSuppliesDescription for Go to decode with the device's current charset.
		/// </summary>
		internal static MarkerSuppliesDto MakeMarkerSupplies(ResponseOid[] oids)
		{
			var status = new MarkerSuppliesDto();

			foreach (var o in oids)
			{
				switch (o.Name)
				{
					case "prtMarkerSuppliesMarkerIndex":
						status.PrtMarkerSuppliesMarkerIndex = (int)o.GetValue();
						// The supply index comes from the marker-index column, and the
						// critical-alert matching in AdjustStatusForSelnevel uses it.
						status.PrtMarkerSuppliesIndex = Int32.Parse(o.Oid.Split('.').Last());
						break;
					case "prtMarkerSuppliesColorantIndex":
						status.PrtMarkerSuppliesColorantIndex = (int)o.GetValue();
						break;
					case "prtMarkerSuppliesClass":
						status.PrtMarkerSuppliesClass = (int)o.GetValue();
						break;
					case "prtMarkerSuppliesType":
						status.PrtMarkerSuppliesType = (int)o.GetValue();
						break;
					case "prtMarkerSuppliesDescription":
						status.MarkerSuppliesDescription = o.Data;
						break;
					case "prtMarkerSuppliesSupplyUnit":
						status.PrtMarkerSuppliesSupplyUnit = (int)o.GetValue();
						break;
					case "prtMarkerSuppliesMaxCapacity":
						status.PrtMarkerSuppliesMaxCapacity = (int)o.GetValue();
						break;
					case "prtMarkerSuppliesLevel":
						status.PrtMarkerSuppliesLevel = (int)o.GetValue();
						break;
				}
			}

			return status;
		}

		/// <summary>
		/// Only the colorant value column is requested. Its last OID component becomes
		/// PrtMarkerColorantMarkerIndex, and a row without that column keeps index 0.
		/// </summary>
		internal static ColorantDto MakeColorant(ResponseOid[] oids)
		{
			var status = new ColorantDto();
			foreach (var o in oids)
			{
				if (o.Name == "prtMarkerColorantValue")
				{
					status.PrtMarkerColorantMarkerIndex = Int32.Parse(o.Oid.Split('.').Last());
					status.PrtMarkerColorantValue = o.GetValueAsString();
				}
			}

			return status;
		}

		/// <summary>
		/// The supply index comes from the last OID component of the device-index column, so a row
		/// lacking that column keeps index 0. The description stays raw for charset decoding in Go.
		/// </summary>
		internal static FinisherSupplyDto MakeFinSupply(ResponseOid[] oids)
		{
			var status = new FinisherSupplyDto();

			foreach (var o in oids)
			{
				switch (o.Name)
				{
					case "finSupplyDeviceIndex":
						status.FinSupplyDeviceIndex = (int)o.GetValue();
						status.FinSupplyIndex = Int32.Parse(o.Oid.Split('.').Last());
						break;
					case "finSupplyClass":
						status.FinSupplyClass = (int)o.GetValue();
						break;
					case "finSupplyType":
						status.FinSupplyType = (int)o.GetValue();
						break;
					case "finSupplyDescription":
						status.SupplyDescription = o.Data;
						break;
					case "finSupplyUnit":
						status.FinSupplyUnit = (int)o.GetValue();
						break;
					case "finSupplyMaxCapacity":
						status.FinSupplyMaxCapacity = (int)o.GetValue();
						break;
					case "finSupplyCurrentLevel":
						status.FinSupplyCurrentLevel = (int)o.GetValue();
						break;
				}
			}
			return status;
		}

		/// <summary>
		/// Request definition read by SmopRequest.Parse. Gets are single OIDs, and each Walk groups
		/// column OIDs under a name that GetWalk reads back. The Name fields are the keys the Make*
		/// methods switch on, so renaming one here without changing the matching case drops that
		/// value without any error. The finSupply columns end one component deeper than the others.
		/// </summary>
		private const string PrtAlertsMIBs = @"
{
    ""Gets"": [{
        ""Name"": ""prtMarkerCounterUnit"",
        ""Oid"": ""1.3.6.1.2.1.43.10.2.1.3.1.1""
    }, {
        ""Name"": ""prtMarkerLifeCount"",
        ""Oid"": ""1.3.6.1.2.1.43.10.2.1.4.1.1""
    }, {
        ""Name"": ""sysUpTime"",
        ""Oid"": ""1.3.6.1.2.1.1.3.0""
    }],
    ""Walks"": [{
        ""Name"": ""alerts"",
        ""Oids"": [{
            ""Name"": ""prtAlertSeverityLevel"",
            ""Oid"": ""1.3.6.1.2.1.43.18.1.1.2""
        }, {
            ""Name"": ""prtAlertTrainingLevel"",
            ""Oid"": ""1.3.6.1.2.1.43.18.1.1.3""
        }, {
            ""Name"": ""prtAlertGroup"",
            ""Oid"": ""1.3.6.1.2.1.43.18.1.1.4""
        }, {
            ""Name"": ""prtAlertGroupIndex"",
            ""Oid"": ""1.3.6.1.2.1.43.18.1.1.5""
        }, {
            ""Name"": ""prtAlertLocation"",
            ""Oid"": ""1.3.6.1.2.1.43.18.1.1.6""
        }, {
            ""Name"": ""prtAlertCode"",
            ""Oid"": ""1.3.6.1.2.1.43.18.1.1.7""
        }, {
            ""Name"": ""prtAlertDescription"",
            ""Oid"": ""1.3.6.1.2.1.43.18.1.1.8""
        }, {
            ""Name"": ""prtAlertTime"",
            ""Oid"": ""1.3.6.1.2.1.43.18.1.1.9""
        }]
    }, {
        ""Name"": ""inputs"",
        ""Oids"": [{
             ""Name"": ""prtInputType"",
            ""Oid"": ""1.3.6.1.2.1.43.8.2.1.2""
        }, {
           ""Name"": ""prtInputDimUnit"",
            ""Oid"": ""1.3.6.1.2.1.43.8.2.1.3""
        }, {
            ""Name"": ""prtInputMediaDimFeedDirDeclared"",
            ""Oid"": ""1.3.6.1.2.1.43.8.2.1.4""
        }, {
            ""Name"": ""prtInputMediaDimXFeedDirDeclared"",
            ""Oid"": ""1.3.6.1.2.1.43.8.2.1.5""
        }, {
            ""Name"": ""prtInputMediaDimFeedDirChosen"",
            ""Oid"": ""1.3.6.1.2.1.43.8.2.1.6""
        }, {
            ""Name"": ""prtInputMediaDimXFeedDirChosen"",
            ""Oid"": ""1.3.6.1.2.1.43.8.2.1.7""
        }, {
            ""Name"": ""prtInputCapacityUnit"",
            ""Oid"": ""1.3.6.1.2.1.43.8.2.1.8""
        }, {
            ""Name"": ""prtInputMaxCapacity"",
            ""Oid"": ""1.3.6.1.2.1.43.8.2.1.9""
        }, {
            ""Name"": ""prtInputCurrentLevel"",
            ""Oid"": ""1.3.6.1.2.1.43.8.2.1.10""
        }, {
            ""Name"": ""prtInputStatus"",
            ""Oid"": ""1.3.6.1.2.1.43.8.2.1.11""
        }, {
            ""Name"": ""prtInputName"",
            ""Oid"": ""1.3.6.1.2.1.43.8.2.1.13""
        }]
    }, {
        ""Name"": ""supplies"",
        ""Oids"": [{
            ""Name"": ""prtMarkerSuppliesMarkerIndex"",
            ""Oid"": ""1.3.6.1.2.1.43.11.1.1.2""
        }, {
            ""Name"": ""prtMarkerSuppliesColorantIndex"",
            ""Oid"": ""1.3.6.1.2.1.43.11.1.1.3""
        }, {
            ""Name"": ""prtMarkerSuppliesClass"",
            ""Oid"": ""1.3.6.1.2.1.43.11.1.1.4""
        }, {
            ""Name"": ""prtMarkerSuppliesType"",
            ""Oid"": ""1.3.6.1.2.1.43.11.1.1.5""
        },{
            ""Name"": ""prtMarkerSuppliesDescription"",
            ""Oid"": ""1.3.6.1.2.1.43.11.1.1.6""
        },{
            ""Name"": ""prtMarkerSuppliesSupplyUnit"",
            ""Oid"": ""1.3.6.1.2.1.43.11.1.1.7""
        }, {
            ""Name"": ""prtMarkerSuppliesMaxCapacity"",
            ""Oid"": ""1.3.6.1.2.1.43.11.1.1.8""
        }, {
            ""Name"": ""prtMarkerSuppliesLevel"",
            ""Oid"": ""1.3.6.1.2.1.43.11.1.1.9""
        }]
    }, {
        ""Name"": ""colorants"",
        ""Oids"": [{
            ""Name"": ""prtMarkerColorantValue"",
            ""Oid"": ""1.3.6.1.2.1.43.12.1.1.4""
        }]
    }, {
        ""Name"": ""finSupply"",
        ""Oids"": [{
            ""Name"": ""finSupplyDeviceIndex"",
            ""Oid"": ""1.3.6.1.2.1.43.31.1.1.2.1""
        }, {
            ""Name"": ""finSupplyClass"",
            ""Oid"": ""1.3.6.1.2.1.43.31.1.1.3.1""
        }, {
            ""Name"": ""finSupplyType"",
            ""Oid"": ""1.3.6.1.2.1.43.31.1.1.4.1""
        }, {
            ""Name"": ""finSupplyDescription"",
            ""Oid"": ""1.3.6.1.2.1.43.31.1.1.5.1""
        }, {
            ""Name"": ""finSupplyUnit"",
            ""Oid"": ""1.3.6.1.2.1.43.31.1.1.6.1""
        }, {
            ""Name"": ""finSupplyMaxCapacity"",
            ""Oid"": ""1.3.6.1.2.1.43.31.1.1.7.1""
        }, {
            ""Name"": ""finSupplyCurrentLevel"",
            ""Oid"": ""1.3.6.1.2.1.43.31.1.1.8.1""
        }]
    }]
}
";

		/// <summary>
		/// Matched against alert and supply fields in the manufacturer adjustment. The percent unit
		/// also appears in the simulated data.
		/// </summary>
		private const int PrtAlertSeverityLevel_Critical = 3;
		private const int PrtAlertGroup_MarkerSupplies = 11;
		private const int PrtMarkerSuppliesSupplyUnit_Percent = 19;

		/// <summary>
		/// Shared by all instances. GetStatus creates a fresh getter for each name on every call.
		/// </summary>
		private static InstanceFactory<IPrinterStatusGetter> s_statusGetterFactory =
			new InstanceFactory<IPrinterStatusGetter>();

		/// <summary>
		/// Builds a fixed status with one alert, five inputs, five supplies, four colorants and one
		/// finisher supply. Only SysUpTime varies: the cast binds to TotalSeconds first, so whole
		/// seconds since process start are multiplied by 100, and 12.7 s gives 1200. This reads
		/// m_device, so Go's null check must come first.
		/// </summary>
		private SubtaskResult MakeSimulation()
		{
			PrinterStatusDto statusDto = new PrinterStatusDto
			{
				Status = DevStatus.Up,
				UnitCodes = Array.Empty<string>(),
				ServiceCall = "",
				ConsoleDisplayContents = Array.Empty<string>(),
				SysUpTime = (uint)(DateTime.UtcNow - Program.StartedUtc).TotalSeconds * 100,
				PrtMarkerLifeCount = 1100557,
				PrtMarkerCounterUnit = 7
			};

			statusDto.Alerts = new AlertDto[]
			{
				new AlertDto
				{
					PrtAlertSeverityLevel = 4, // 1=other 2=unknown 3=2=CRITICAL 4=WARNING 5=INFORMATIONAL
					PrtAlertTrainingLevel = 3, // 1=other 2=unknown 3=2=esential 4=optional 5=fYI
					PrtAlertGroup = 8,
					PrtAlertGroupIndex = 2,
					PrtAlertCode = 808,
					PrtAlertLocation = 1,
					Duration = 1000,
					PrtAlertDescription = "paper is out (a4)"
				}
			};

			statusDto.Inputs = new InputDto[]
			{
				new InputDto{
					PrtInputIndex = 1,
					PrtInputType = 5, // 3= sheet b= manualFeed
					PrtInputDimUnit = 4, // 3}inch, 4}tenThousandthsOfInches
					PrtInputMediaDimFeedDirChosen = ~1,
					PrtInputMediaDimXFeedDirChosen = ~1, // -2= other
					PrtInputMediaDimFeedDirDeclared = ~1,
					PrtInputMediaDimXFeedDirDeclared = ~1,
					PrtInputCapacityUnit = 8,// 3}sheets, 4}feet, 7}meters, 8)items
					PrtInputMaxCapacity = 100, // -2}other
					PrtInputCurrentLevel = 0, // Sheet Count. -1}unknown -2}a least one remaining -3}0 present
					PrtInputStatus = 9, // 3)idle 4)printing 5)warmup 6)stopped  9) coldwarmup
					PrtInputName = "Stack Bypass",
				},
				new InputDto{
					PrtInputIndex = 2,
					PrtInputType = 3,
					PrtInputDimUnit = 4, // 3}inch, 4}tenThousandthsOfInches
					PrtInputMediaDimFeedDirChosen = 210000, // A4=210mm x 297mm
					PrtInputMediaDimXFeedDirChosen = 297000, // A4=210mm x 297mm
					PrtInputMediaDimFeedDirDeclared = 210000,
					PrtInputMediaDimXFeedDirDeclared = 297000,
					PrtInputCapacityUnit = 8,// 3}sheets, 4}feet, 7}meters, 8)items
					PrtInputMaxCapacity = 550,
					PrtInputCurrentLevel = 0, // Sheet Count. -1}unknown -2}a least one remaining -3}0 present
					PrtInputStatus = 9, // 3)idle 4)printing 5)warmup 6)stopped  9) coldwarmup
					PrtInputName = "Drawer 1",
				},
				new InputDto{
					PrtInputIndex = 3,
					PrtInputType = 3,
					PrtInputDimUnit = 4, // 3}inch, 4}tenThousandthsOfInches
					PrtInputMediaDimFeedDirChosen = 210000, // A4=210mm x 297mm
					PrtInputMediaDimXFeedDirChosen = 297000, // A4=210mm x 297mm
					PrtInputMediaDimFeedDirDeclared = 210000,
					PrtInputMediaDimXFeedDirDeclared = 297000,
					PrtInputCapacityUnit = 8,// 3}sheets, 4}feet, 7}meters, 8)items
					PrtInputMaxCapacity = 550,
					PrtInputCurrentLevel = 550,  // Sheet Count. -1}unknown -2}a least one remaining -3}0 present
					PrtInputStatus = 9, // 3)idle 4)printing 5)warmup 6)stopped  9) coldwarmup
					PrtInputName = "Drawer 2",
				},
				new InputDto{
					PrtInputIndex = 4,
					PrtInputType = 3,
					PrtInputDimUnit = 4, // 3}inch, 4}tenThousandthsOfInches
					PrtInputMediaDimFeedDirChosen = 297000, // A4=210mm x 297mm
					PrtInputMediaDimXFeedDirChosen = 210000, // A4=210mm x 297mm
					PrtInputMediaDimFeedDirDeclared = 297000,
					PrtInputMediaDimXFeedDirDeclared = 210000,
					PrtInputCapacityUnit = 8,// 3}sheets, 4}feet, 7}meters, 8)items
					PrtInputMaxCapacity = 550,
					PrtInputCurrentLevel = 550, // Sheet Count. -1}unknown -2}a least one remaining -3}0 present
					PrtInputStatus = 9, // 3)idle 4)printing 5)warmup 6)stopped  9) coldwarmup
					PrtInputName = "Drawer 3",
				},
				new InputDto{
					PrtInputIndex = 5,
					PrtInputType = 3,
					PrtInputDimUnit = 4, // 3}inch, 4}tenThousandthsOfInches
					PrtInputMediaDimFeedDirChosen = 420000, // A3=297mmx420mm
					PrtInputMediaDimXFeedDirChosen = 297000, // A3=297mmx420mm
					PrtInputMediaDimFeedDirDeclared = 420000,
					PrtInputMediaDimXFeedDirDeclared = 297000,
					PrtInputCapacityUnit = 8,// 3}sheets, 4}feet, 7}meters, 8)items
					PrtInputMaxCapacity = 550,
					PrtInputCurrentLevel = 275, // Sheet Count. -1}unknown -2}a least one remaining -3}0 present
					PrtInputStatus = 9, // 3)idle 4)printing 5)warmup 6)stopped  9) coldwarmup
					PrtInputName = "Drawer 4",
				}
			};

			// The toner rows already have max capacity 100, the value the manufacturer adjustment
			// would set for the percent unit. The waste-toner row uses -2 for both capacity and
			// level.
			statusDto.Supplies = new MarkerSuppliesDto[]
			{
				new MarkerSuppliesDto{
					PrtMarkerSuppliesIndex = 1,
					PrtMarkerSuppliesMarkerIndex = 1,
					PrtMarkerSuppliesColorantIndex = 1,
					PrtMarkerSuppliesClass = 3,// 3= supplyThatIsConsumed 4= receptacleThatIsFilled
					PrtMarkerSuppliesType = 3, //  3= toner
					PrtMarkerSuppliesSupplyUnit = PrtMarkerSuppliesSupplyUnit_Percent,// 3=sheets, 19=percent, 8=items
					PrtMarkerSuppliesMaxCapacity = 100,
					PrtMarkerSuppliesLevel = 86,
					PrtMarkerSuppliesDescription = "Selnevel NPG-45 Black Toner",
				},
				new MarkerSuppliesDto{
					PrtMarkerSuppliesIndex = 2,
					PrtMarkerSuppliesMarkerIndex = 1,
					PrtMarkerSuppliesColorantIndex = 2,
					PrtMarkerSuppliesClass = 3,// 3= supplyThatIsConsumed 4= receptacleThatIsFilled
					PrtMarkerSuppliesType = 3, //  3= toner
					PrtMarkerSuppliesSupplyUnit = PrtMarkerSuppliesSupplyUnit_Percent,// 3=sheets, 19=percent, 8=items
					PrtMarkerSuppliesMaxCapacity = 100,
					PrtMarkerSuppliesLevel = 46,
					PrtMarkerSuppliesDescription = "Selnevel NPG-45 Cyan Toner",
				},
				new MarkerSuppliesDto{
					PrtMarkerSuppliesIndex = 3,
					PrtMarkerSuppliesMarkerIndex = 1,
					PrtMarkerSuppliesColorantIndex = 3,
					PrtMarkerSuppliesClass = 3,// 3= supplyThatIsConsumed 4= receptacleThatIsFilled
					PrtMarkerSuppliesType = 3, //  3= toner
					PrtMarkerSuppliesSupplyUnit = PrtMarkerSuppliesSupplyUnit_Percent,// 3=sheets, 19=percent, 8=items
					PrtMarkerSuppliesMaxCapacity = 100,
					PrtMarkerSuppliesLevel = 55,
					PrtMarkerSuppliesDescription = "Selnevel NPG-45 Magenta Toner",
				},
				new MarkerSuppliesDto{
					PrtMarkerSuppliesIndex = 4,
					PrtMarkerSuppliesMarkerIndex = 1,
					PrtMarkerSuppliesColorantIndex = 4,
					PrtMarkerSuppliesClass = 3,// 3= supplyThatIsConsumed 4= receptacleThatIsFilled
					PrtMarkerSuppliesType = 3, //  3= toner
					PrtMarkerSuppliesSupplyUnit = PrtMarkerSuppliesSupplyUnit_Percent,// 3=sheets, 19=percent, 8=items
					PrtMarkerSuppliesMaxCapacity = 100,
					PrtMarkerSuppliesLevel = 77,
					PrtMarkerSuppliesDescription = "Selnevel NPG-45 Yellow Toner",
				},
				new MarkerSuppliesDto{
					PrtMarkerSuppliesIndex = 1,
					PrtMarkerSuppliesMarkerIndex = 1,
					PrtMarkerSuppliesColorantIndex = 0,
					PrtMarkerSuppliesClass = 4,// 3= supplyThatIsConsumed 4= receptacleThatIsFilled
					PrtMarkerSuppliesType = 4, //  4= wasteToner
					PrtMarkerSuppliesSupplyUnit = PrtMarkerSuppliesSupplyUnit_Percent,// 3=sheets, 19=percent, 8=items
					PrtMarkerSuppliesMaxCapacity = -2,
					PrtMarkerSuppliesLevel = -2,
					PrtMarkerSuppliesDescription = "Waste Tonerr",
				},
			};

			statusDto.Colors = new ColorantDto[]
			{
				new ColorantDto{ PrtMarkerColorantMarkerIndex =1, PrtMarkerColorantValue = "black" },
				new ColorantDto{ PrtMarkerColorantMarkerIndex =2, PrtMarkerColorantValue = "cyan" },
				new ColorantDto{ PrtMarkerColorantMarkerIndex =3, PrtMarkerColorantValue = "magenta" },
				new ColorantDto{ PrtMarkerColorantMarkerIndex =4, PrtMarkerColorantValue = "yellow" },
			};

			statusDto.FinSupplies = new FinisherSupplyDto[]
			{
				new FinisherSupplyDto{
					FinSupplyIndex =1,
					FinSupplyDeviceIndex =2,
					FinSupplyClass=3,
					FinSupplyType= 32,
					FinSupplyUnit =PrtMarkerSuppliesSupplyUnit_Percent,
					FinSupplyMaxCapacity =100,
					FinSupplyCurrentLevel =25,
					FinSupplyDescription= "Staples"
				}
			};

			// Unlike the real path, this marks the device Up without any contact with it.
			RouterAPIFacade.SetDevicePowerState(m_device.DeviceId, DevStatus.Up);
			var deviceStatus = CreateDeviceStatusDTO(statusDto);
			return MakeResult(SubtaskResult.StatusCode.Success, deviceStatus);
		}
	}
}
