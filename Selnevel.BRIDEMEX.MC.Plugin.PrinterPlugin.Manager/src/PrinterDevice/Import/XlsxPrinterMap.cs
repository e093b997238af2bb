/*
 * Maps one spreadsheet row to a Printer by finding each column through its header name, so column
 * order in the sheet does not matter. Rows whose DeviceType is not exactly "Printer" are skipped
 * by returning null, as are rows whose header and row lengths differ. Text fields are copied as
 * written. Network addresses, time zone, numbers and enums are parsed only when their cell is not
 * blank; otherwise they keep the Printer's defaults. A missing header column or a FormatException
 * from parsing also yields null instead of a partial printer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using Selnevel.BRIDEMEX.MC.Manager.Import;
using static Selnevel.BRIDEMEX.MC.Node.Model.DeviceBase;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.PrinterDevice.Model;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.PrinterDevice.Import
{
    public class XlsxPrinterMap : XlsxClassMap<Printer>
    {
        public override Printer ConvertFromString(IList<string> header, IList<string> row)
        {
            // Cells are paired with headers by index, so a length mismatch would misalign every
            // field.
            if (header == null || row == null || header.Count() != row.Count())
            {
                return null;
            }

            var printer = new Printer();
            try
            {
                var deviceType = row[header.IndexOf("DeviceType")];
                // The comparison is exact and case-sensitive, so "printer" or any other device
                // type drops the row.
                if (string.IsNullOrWhiteSpace(deviceType) || deviceType != "Printer")
                {
                    return null;
                }

                printer.DeviceType = deviceType;
                // A header absent from the sheet gives IndexOf -1, and an indexer that rejects -1
                // with ArgumentOutOfRangeException sends the row to the catch below.
                printer.SerialNumber = row[header.IndexOf("SerialNumber")];
                printer.DeviceName = row[header.IndexOf("DeviceName")];
                printer.ProductName = row[header.IndexOf("ProductName")];
                printer.Manufacturer = row[header.IndexOf("Manufacturer")];
                printer.Location = row[header.IndexOf("Location")];
                printer.Organization = row[header.IndexOf("Organization")];
                printer.Hint = row[header.IndexOf("Hint")];

                // A blank cell leaves the property unset, and a malformed address raises
                // FormatException and drops the row.
                if (!string.IsNullOrWhiteSpace(row[header.IndexOf("IPv4Address")]))
                {
                    printer.IPv4Address = IPAddress.Parse(row[header.IndexOf("IPv4Address")]);
                }

                if (!string.IsNullOrWhiteSpace(row[header.IndexOf("SubnetMask")]))
                {
                    printer.SubnetMask = IPAddress.Parse(row[header.IndexOf("SubnetMask")]);
                }

                if (!string.IsNullOrWhiteSpace(row[header.IndexOf("GatewayAddress")]))
                {
                    printer.GatewayAddress = IPAddress.Parse(row[header.IndexOf("GatewayAddress")]);
                }

                if (!string.IsNullOrWhiteSpace(row[header.IndexOf("IPv6Address")]))
                {
                    printer.IPv6Address = IPAddress.Parse(row[header.IndexOf("IPv6Address")]);
                }

                printer.Hostname = row[header.IndexOf("Hostname")];

                if (!string.IsNullOrWhiteSpace(row[header.IndexOf("PhysicalAddress")]))
                {
                    printer.PhysicalAddress = PhysicalAddress.Parse(row[header.IndexOf("PhysicalAddress")]);
                }

                printer.Note = row[header.IndexOf("Note")];

                if (!string.IsNullOrWhiteSpace(row[header.IndexOf("Timezone")]))
                {
                    // The id must be a time zone id known to the host system.
                    printer.Timezone = TimeZoneInfo.FindSystemTimeZoneById(row[header.IndexOf("Timezone")]);
                }

                printer.Link = row[header.IndexOf("Link")];
                printer.LocalIndex = row[header.IndexOf("LocalIndex")];
                
                if (!string.IsNullOrWhiteSpace(row[header.IndexOf("NumOfColors")]))
                {
                    printer.NumOfColors = int.Parse(row[header.IndexOf("NumOfColors")]);
                }

                if (!string.IsNullOrWhiteSpace(row[header.IndexOf("MediaPathMaxSpeed")]))
                {
                    printer.MediaPathMaxSpeed = int.Parse(row[header.IndexOf("MediaPathMaxSpeed")]);
                }

                if (!string.IsNullOrWhiteSpace(row[header.IndexOf("MediaPathMaxSpeedPrintUnit")]))
                {
                    // Enum.Parse is case-sensitive here and also accepts numeric strings.
                    printer.MediaPathMaxSpeedPrintUnit = (PrinterDto.MaxSpeedPrintUnit)Enum.Parse(typeof(PrinterDto.MaxSpeedPrintUnit), row[header.IndexOf("MediaPathMaxSpeedPrintUnit")]);
                }

                if (!string.IsNullOrWhiteSpace(row[header.IndexOf("State")]))
                {
                    printer.State = (DeviceState)Enum.Parse(typeof(DeviceState), row[header.IndexOf("State")]);
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                // Each caught failure discards the partly filled printer, and no error detail is
                // kept.
                return null;
            }
            catch (FormatException)
            {
                return null;
            }

            return printer;
        }
    }
}
