/*
 * Reads status from devices treated as large-format printers over SMOP, and rewrites their supply
 * entries so they look like standard PRINTER-MIB supplies. Match first checks manufacturer and
 * product name, then asks the device for a 'GARO' interpreter and an empty prtMarkerSuppliesClass
 * walk. GetStatus sends the fixed get/walk request defined below and builds a status DTO from the
 * reply. It then sets each supply's class, type and colorant index from its description, which is
 * decoded with the device charset for matching and re-encoded once split into words.
 */
using Selnevel.PelneNex.Protocol.Snmp.Smop;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Iana;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Agent.CounterReader.Snmp;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Agent.StatusMonitor;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.StatusMonitor
{
    /// <summary>
    /// SMOPを利用したLFPステータス取得
    /// </summary>
    public class LfpStatusGetter : IPrinterStatusGetter
    {
        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        // 取得しないでよいPRINTER-MIB項目は除外しています
        private const string LfpAlertsMIBs = @"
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
    }]
}
";

        /// <summary>
        /// Queried only by HasPrtMarkerSuppliesClass and left out of the request above; for these
        /// devices GetStatus derives the supply class from descriptions instead.
        /// </summary>
        private static readonly RequestOid PrtMarkerSuppliesClass = new RequestOid("prtMarkerSuppliesClass", "1.3.6.1.2.1.43.11.1.1.4");

        /// <summary>
        /// キャメルケースの文字列を単語に区切るための正規表現
        /// </summary>
        private static Regex CamelToWords = new Regex(@"(\B[A-Z])", RegexOptions.Compiled);

        #region IPrinterStatusGetter メンバー

        /// <summary>
        /// Match
        /// </summary>
        /// <param name="device"></param>
        /// <param name="addr"></param>
        /// <param name="snmpParams"></param>
        /// <returns></returns>
        public bool Match(DeviceDTO device, IPAddress addr, SnmpParameters snmpParams)
        {
            // Only a device whose Manufacturer matches case-insensitively and whose ProductName
            // starts with neither excluded prefix is probed over the network; every other device
            // gets false with no SNMP traffic.
            if (device.Manufacturer.Equals("selnevel", StringComparison.InvariantCultureIgnoreCase) &&
                !device.ProductName.StartsWith("iR") && !device.ProductName.StartsWith("LBP"))
            {
                // Both probes talk to the device; any exception from either, such as a timeout, is
                // swallowed and control falls through to return false.
                try
                {
                    // LFPならGARO
                    return Device.GetInterpreterDescription(addr, snmpParams).Any(i => "GARO".Equals(i, StringComparison.InvariantCultureIgnoreCase)) && !HasPrtMarkerSuppliesClass(addr, snmpParams);
                }
                catch (Exception)
                {
                }
            }
            return false;
        }

        /// <summary>
        /// Walks the single prtMarkerSuppliesClass column; a device returning at least one row
        /// reports supply classes itself, so Match rejects it.
        /// </summary>
        private bool HasPrtMarkerSuppliesClass(IPAddress addr, SnmpParameters snmpParams)
        {
            var request = new SmopRequest();
            var walk = new RequestWalk("table");
            walk.Oids.Add(PrtMarkerSuppliesClass);
            request.Walks.Add(walk);

            var response = request.GetResponse(addr, snmpParams);
            var table = response.GetWalk("table");
            return table.Walk.Length != 0;
        }
        /// <summary>
        /// GetPrinterStatusDto
        /// </summary>
        /// <param name="addr"></param>
        /// <param name="snmpParams"></param>
        /// <returns></returns>
        public PrinterStatusDto GetStatus(IPAddress addr, SnmpParameters snmpParams)
        {
            s_logger.Info("{0} is LFP.", addr.ToString());

            // ローカルオブジェクトを作り、解析する
            var request = SmopRequest.Parse(LfpAlertsMIBs);

            try
            {
                // Reading Result blocks until the task finishes and wraps any failure in an
                // AggregateException, which the catch below turns into a SocketException.
                var response = request.GetAllResponseAsync(addr, snmpParams);

                var printerStatusDto = PrinterStatusMonitorSubTask.MakeStatusFromSmopResponse(response.Result);
                // The same charset decodes descriptions for matching and re-encodes the reworded
                // text, so both conversions agree.
                var charset = Device.GetGeneralCurrentCharset(addr, snmpParams);   // Charset取得

                // Only Supplies are rewritten; Colors is read for colorant lookup but left
                // unchanged.
                foreach (var supply in printerStatusDto.Supplies)
                {
                    // Matching is done on the UTF-8 form; a null result skips both branches below.
                    var description = CharSetExtension.IanaToUtf8(charset, supply.MarkerSuppliesDescription);
                    // Any description ending in 'InkCartridge' is an ink supply:
                    // 'CyanInkCartridge' becomes a consumed ink supply whose colorant index comes
                    // from its 'Cyan' prefix.
                    if (description != null && description.EndsWith("InkCartridge", StringComparison.InvariantCultureIgnoreCase))
                    {
                        supply.PrtMarkerSuppliesClass = (int)PrtMarkerSuppliesClassId.PrtMarkerSuppliesClassId_SupplyThatIsConsumed;
                        supply.PrtMarkerSuppliesType = (int)PrtMarkerSuppliesTypeId.PrtMarkerSuppliesTypeId_Ink;
                        supply.PrtMarkerSuppliesColorantIndex = GetColorantIndex(description, printerStatusDto.Colors);
                    }
                    else if (description != null && description.Equals("WasteInkTank", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // The waste tank must match exactly; it is a receptacle that fills and has
                        // no colorant, hence index 0.
                        supply.PrtMarkerSuppliesClass = (int)PrtMarkerSuppliesClassId.PrtMarkerSuppliesClassId_ReceptaclesThatAreFilled;
                        supply.PrtMarkerSuppliesType = (int)PrtMarkerSuppliesTypeId.PrtMarkerSuppliesTypeId_WasteInk;
                        supply.PrtMarkerSuppliesColorantIndex = 0;
                    }
                    // Runs for every supply, also unmatched ones; a null description is left as reported.
                    if (description != null)
                    {
                        // 'WasteInkTank' becomes 'Waste Ink Tank' before re-encoding; this has to
                        // follow the matching above, which relies on the unsplit form.
                        supply.MarkerSuppliesDescription = CharSetExtension.Utf8ToIana(charset, CamelCaseToString(description));
                    }
                }

                return printerStatusDto;
            }
            catch (AggregateException)
            {
                // Callers see only a SocketException; the inner exception and its message are not
                // carried over.
                throw new SocketException();
            }
        }

        /// <summary>
        /// Inserts a space before each capital that is not at a word boundary: 'CyanInkCartridge'
        /// gives 'Cyan Ink Cartridge', and consecutive capitals are each split, so 'ABC' gives 'A B
        /// C'.
        /// </summary>
        private static string CamelCaseToString(string camel)
        {
            return CamelToWords.Replace(camel, " $1");
        }

        /// <summary>
        /// Returns the marker index of the first colorant whose value, with spaces removed,
        /// case-insensitively prefixes the description; 'Photo Cyan' becomes 'PhotoCyan' and
        /// matches 'PhotoCyanInkCartridge'. Collection order decides ties, and 0 means no colorant
        /// matched.
        /// </summary>
        private static int GetColorantIndex(string description, ICollection<ColorantDto> colors)
        {
            foreach (var color in colors)
            {
                if (description.StartsWith(color.PrtMarkerColorantValue.Replace(" ", ""), StringComparison.InvariantCultureIgnoreCase))
                {
                    return color.PrtMarkerColorantMarkerIndex;
                }
            }
            return 0;
        }
        #endregion
    }
}
