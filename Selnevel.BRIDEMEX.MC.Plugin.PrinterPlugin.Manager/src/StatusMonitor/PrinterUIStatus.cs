/*
 * Holds a printer status in the shape serialized to JSON for the UI. It is built either empty or
 * from a PrinterStatusDto by wrapping each alert, marker supply, input and finisher supply in its
 * own UI type. Both constructors start the four lists as new, empty lists.
 */
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.StatusMonitor
{
    public class PrinterUIStatus
    {
        [JsonProperty("prtMarkerLifeCount")]
        public uint PrtMarkerLifeCount { set; get; }

        [JsonProperty(PropertyName = "contents")]
        public ICollection<string> ConsoleDisplayContents { set; get; }

        [JsonProperty(PropertyName = "status")]
        public Selnevel.BRIDEMEX.MC.DTO.MA.DevStatus Status { set; get; }

        [JsonProperty("alerts")]
        public ICollection<Alert> Alerts { set; get; }

        [JsonProperty("serviceCall")]
        public string ServiceCall { set; get; }

        [JsonProperty("supplies")]
        public ICollection<MarkerSupplies> Supplies { set; get; }

        [JsonProperty(PropertyName = "sysUpTime")]
        public uint SysUpTime { set; get; }

        [JsonProperty(PropertyName = "unitCodes")]
        public ICollection<string> UnitCodes { set; get; }

        [JsonProperty("inputs")]
        public ICollection<Input> Inputs { set; get; }

        [JsonProperty("finSupplies")]
        public ICollection<FinisherSupply> FinSupplies { set; get; }

        public PrinterUIStatus()
        {
            Alerts = new List<Alert>();
            Supplies = new List<MarkerSupplies>();
            Inputs = new List<Input>();
            FinSupplies = new List<FinisherSupply>();
        }

        /// <summary>
        /// status and its Alerts, Supplies, Inputs and FinSupplies must be non-null, since foreach
        /// over a null collection throws NullReferenceException.
        /// </summary>
        public PrinterUIStatus(PrinterStatusDto status)
        {
            Alerts = new List<Alert>();
            Supplies = new List<MarkerSupplies>();
            Inputs = new List<Input>();
            FinSupplies = new List<FinisherSupply>();
            foreach (AlertDto alert in status.Alerts)
            {
                Alerts.Add(new Alert(alert));
            }
            foreach (MarkerSuppliesDto ms in status.Supplies)
            {
                // Each supply receives the whole status color set alongside its own data.
                Supplies.Add(new MarkerSupplies(ms, status.Colors));
            }
            foreach (InputDto input in status.Inputs)
            {
                Inputs.Add(new Input(input));
            }

            foreach (FinisherSupplyDto finSupply in status.FinSupplies)
            {
                FinSupplies.Add(new FinisherSupply(finSupply));
            }

            Status = status.Status;
            PrtMarkerLifeCount = status.PrtMarkerLifeCount;
            // ConsoleDisplayContents and UnitCodes are assigned by reference, so they are the same
            // collection objects the DTO holds.
            ConsoleDisplayContents = status.ConsoleDisplayContents;
            ServiceCall = status.ServiceCall;
            // Integer division by 6000 truncates: 12000 becomes 2 and 5999 becomes 0.
            SysUpTime = status.SysUpTime / 6000;
            UnitCodes = status.UnitCodes;
        }

        public enum StatusTC { Down = 0, Up = 1, Noresponse = 4, Conflict = 5 };
    }
}
