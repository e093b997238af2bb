using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Manager.Export;
using Selnevel.BRIDEMEX.MC.Manager.Import;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.PrinterDevice.Import;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.PrinterDevice.Model;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.PrinterDevice
{
	/// <summary>
	/// Node's accessor of the devices of type "Printer" (found by NodeProvider by that name): printers as PrinterDto JSON,
	/// export and import of the printer list, through PrinterProvider.
	/// </summary>
	public class PrinterDeviceAccessor : DeviceAccessor
	{
		public override bool AddOrUpdateDevices(string json)
		{
			using (var provider = new PrinterProvider())
			{
				foreach (var dto in JsonConvert.DeserializeObject<List<PrinterDto>>(json))
				{
					provider.AddOrUpdatePrinter(ModelConverter.DtoToPrinter(dto), out _);
				}
			}
			return true;
		}

		public override bool UpdateDevice(string json)
		{
			using (var provider = new PrinterProvider())
			{
				provider.UpdatePrinter(ModelConverter.DtoToPrinter(JsonConvert.DeserializeObject<PrinterDto>(json)), out _);
			}
			return true;
		}

		public override MemoryStream ExportDevices(DeviceImportResult.FileType fileType, bool exportData)
		{
			return Export(fileType, exportData, p => true);
		}

		public override MemoryStream ExportDevices(DeviceImportResult.FileType fileType, bool exportData, IEnumerable<Guid> regionIds)
		{
			return Export(fileType, exportData, p => regionIds.Contains(p.RegionId));
		}

		/// <summary>
		/// Reads the rows XlsxPrinterMap takes (xlsx); rows it refuses, and printers outside the regions given, are reported failed.
		/// </summary>
		public override ICollection<Guid> ImportDevices(Stream stream, DeviceImportResult.FileType fileType,
			IEnumerable<Region> regions, Action<DeviceImportResult> updateResult)
		{
			var ids = new List<Guid>();
			var printers = new XlsxImporter<Printer, XlsxPrinterMap>().Import(stream);
			using (var node = new NodeProvider())
			using (var provider = new PrinterProvider())
			{
				for (int i = 0; i < printers.Count; i++)
				{
					var printer = printers[i];
					if (printer != null)
					{
						printer.RegionId = node.GetRegionIdForDevice(printer);
					}
					if (printer == null || (regions != null && !regions.Any(r => r.RegionId == printer.RegionId)))
					{
						updateResult?.Invoke(new DeviceImportResult(i + 1, printers.Count, false));
						continue;
					}
					ids.Add(provider.AddOrUpdatePrinter(printer, out _).DeviceId);
					updateResult?.Invoke(new DeviceImportResult(i + 1, printers.Count));
				}
			}
			return ids;
		}

		public override string GetDevice(Guid id)
		{
			using (var provider = new PrinterProvider())
			{
				var printer = provider.GetPrinter(id);
				return printer == null ? null : JsonConvert.SerializeObject(printer.ToDto());
			}
		}

		public override string GetDevices()
		{
			using (var provider = new PrinterProvider())
			{
				return JsonConvert.SerializeObject(provider.GetPrinters().Select(p => p.ToDto()).ToList());
			}
		}

		public override string GetDevices(Guid agentId)
		{
			using (var provider = new PrinterProvider())
			{
				return JsonConvert.SerializeObject(provider.GetPrinters().Where(p => p.AgentId == agentId).Select(p => p.ToDto()).ToList());
			}
		}

		private static MemoryStream Export(DeviceImportResult.FileType fileType, bool exportData, Func<Printer, bool> filter)
		{
			List<Printer> printers;
			using (var provider = new PrinterProvider())
			{
				printers = exportData ? provider.GetPrinters().Where(filter).ToList() : new List<Printer>();
			}
			switch (fileType)
			{
				case DeviceImportResult.FileType.xlsx:
					return new XlsxExporter<Printer>(Columns(new XlsxExporterSettings<Printer>())).Export(printers);
				case DeviceImportResult.FileType.tsv:
					return new CsvExporter<Printer>(Columns(new CsvExporterSettings<Printer>("\t"))).Export(printers);
				default:
					return new CsvExporter<Printer>(Columns(new CsvExporterSettings<Printer>())).Export(printers);
			}
		}

		/// <summary>
		/// The columns XlsxPrinterMap reads back.
		/// </summary>
		private static S Columns<S>(S s) where S : ExporterSettings<Printer>
		{
			s.Add("DeviceType", p => p.DeviceType);
			s.Add("SerialNumber", p => p.SerialNumber);
			s.Add("DeviceName", p => p.DeviceName);
			s.Add("ProductName", p => p.ProductName);
			s.Add("Manufacturer", p => p.Manufacturer);
			s.Add("Location", p => p.Location);
			s.Add("Organization", p => p.Organization);
			s.Add("Hint", p => p.Hint);
			s.Add("IPv4Address", p => p.IPv4Address);
			s.Add("SubnetMask", p => p.SubnetMask);
			s.Add("GatewayAddress", p => p.GatewayAddress);
			s.Add("IPv6Address", p => p.IPv6Address);
			s.Add("Hostname", p => p.Hostname);
			s.Add("PhysicalAddress", p => p.PhysicalAddress);
			s.Add("Note", p => p.Note);
			s.Add("Timezone", p => p.Timezone?.Id);
			s.Add("Link", p => p.Link);
			s.Add("LocalIndex", p => p.LocalIndex);
			s.Add("NumOfColors", p => p.NumOfColors);
			s.Add("MediaPathMaxSpeed", p => p.MediaPathMaxSpeed);
			s.Add("MediaPathMaxSpeedPrintUnit", p => p.MediaPathMaxSpeedPrintUnit);
			s.Add("State", p => p.State);
			return s;
		}
	}
}
