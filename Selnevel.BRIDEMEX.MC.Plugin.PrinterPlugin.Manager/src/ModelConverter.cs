using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.PrinterDevice.Model;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager
{
	/// <summary>
	/// Printers to and from the DTOs the agents send and read.
	/// </summary>
	public static class ModelConverter
	{
		public static Printer DtoToPrinter(PrinterDto i_dto)
		{
			var printer = new Printer();
			NodeProvider.DeviceDtoToDeviceBase(i_dto, printer);
			printer.DeviceType = PrinterDto.DeviceTypeName;
			printer.MediaPathMaxSpeed = i_dto.MediaPathMaxSpeed;
			printer.MediaPathMaxSpeedPrintUnit = i_dto.MediaPathMaxSpeedPrintUnit;
			printer.NumOfColors = i_dto.NumOfColors;
			return printer;
		}

		/// <summary>
		/// A printer gives a PrinterDto, any other device a DeviceDTO.
		/// </summary>
		public static DeviceDTO ToDto(this DeviceBase i_device)
		{
			var printer = i_device as Printer;
			var dto = printer == null ? new DeviceDTO() : new PrinterDto
			{
				MediaPathMaxSpeed = printer.MediaPathMaxSpeed,
				MediaPathMaxSpeedPrintUnit = printer.MediaPathMaxSpeedPrintUnit,
				NumOfColors = printer.NumOfColors
			};
			dto.DeviceId = i_device.DeviceId;
			dto.DeviceName = i_device.DeviceName;
			dto.DeviceType = i_device.DeviceType;
			dto.GeoLocation = i_device.GeoLocation;
			dto.Hint = i_device.Hint;
			dto.Hostname = i_device.Hostname;
			dto.IPv4Address = i_device.IPv4Address;
			dto.SubnetMask = i_device.SubnetMask;
			dto.GatewayAddress = i_device.GatewayAddress;
			dto.IPv6Address = i_device.IPv6Address;
			dto.Location = i_device.Location;
			dto.Manufacturer = i_device.Manufacturer;
			dto.Note = i_device.Note;
			dto.Organization = i_device.Organization;
			dto.PhysicalAddress = i_device.PhysicalAddress;
			dto.ProductName = i_device.ProductName;
			dto.SerialNumber = i_device.SerialNumber;
			dto.Timezone = i_device.Timezone;
			return dto;
		}
	}
}
