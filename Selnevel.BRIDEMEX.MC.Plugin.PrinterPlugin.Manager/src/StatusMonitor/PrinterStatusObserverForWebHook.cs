/*
 * Turns printer status updates into webhook messages. For each update it loads the printer and
 * compares the new alerts with the previous ones. It builds a device DTO and removes IP, MAC, host
 * name and serial number according to the "PrinterStatus" "options" setting and the gdpr flag. It
 * then queues one message if the alerts changed, and at most one each for changed input, supply
 * and finisher supply levels. Every message carries the same device DTO and the new status.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using Newtonsoft.Json;
using NLog;

using Selnevel.BRIDEMEX.MC.Commons.Flagger;
using Selnevel.BRIDEMEX.MC.LocalConfig;
using Selnevel.BRIDEMEX.MC.Manager.WebHook;
using Selnevel.BRIDEMEX.MC.Manager.WebHook.Model;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.PrinterDevice;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.PrinterDevice.Model;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.StatusMonitor
{
    internal class PrinterStatusObserverForWebHook : IObserver<PrinterStatusUpdate>
    {
        #region Private fields
        private static Logger s_logger = LogManager.GetCurrentClassLogger();
        #endregion

        #region Private Const fields
        private const string FlagGdpr = "gdpr";
        #endregion

        #region IObserver<T> implementation
        public void OnNext(PrinterStatusUpdate update)
        {
            // An update whose device has no printer record is dropped without any message.
            Printer printer = null;
            using (var printerDc = new PrinterProvider())
            {
                printer = printerDc.GetPrinter(update.DeviceId);
            }
            if (printer == null)
            {
                return;
            }
            // Printer Status
            var prevAlert = update.PrevStatus?.GetAlerts<PrinterStatus>();
            // prevAlert is null when there is no previous status, and newAlert falls back to a
            // status built from the plain status value when the new status carries no alerts.
            var newAlert = update.NewStatus.GetAlerts<PrinterStatus>() ?? new PrinterStatus(update.NewStatus.Status);
            var diff = new PrinterStatusDiff(printer, newAlert, prevAlert);

            // plugin options check
            var options = new Dictionary<string, bool>
            {
                { "includeIp", true },
                { "includeMac", true },
                { "includeHost", true },
                { "includeSerial", true },
            };

            // The defaults set all four fields to true. A stored setting replaces the whole
            // dictionary rather than merging with it, so keys missing from it count as absent
            // below.
            using (var configProvider = new LocalConfigProvider())
            {
                var config = configProvider.GetConfig("PrinterStatus", "options");
                if (!string.IsNullOrWhiteSpace(config))
                {
                    // Malformed JSON leaves the defaults in place.
                    try
                    {
                        options = JsonConvert.DeserializeObject<Dictionary<string, bool>>(config);
                    }
                    catch
                    {
                        // Do nothing use default values
                    }
                }
            }

            var deviceDto = printer.ToDto();

            // GDPR
            // remove PII data from webhook
            var gdpr = Flagger.IsEnabled(FlagGdpr);

            // IP
            bool include;
            // With gdpr on, IP and MAC are removed when their key is absent from the options. An
            // explicit false removes them either way, and an explicit true keeps them even with
            // gdpr on. For example, stored options {"includeMac":true} with gdpr on drop the IP
            // addresses but keep the MAC.
            if ((gdpr && !options.ContainsKey("includeIp"))
                || options.TryGetValue("includeIp", out include) && !include)
            {
                deviceDto.IPv4Address = null;
                deviceDto.IPv6Address = null;
            }

            // MAC
            if ((gdpr && !options.ContainsKey("includeMac"))
                || options.TryGetValue("includeMac", out include) && !include)
            {
                deviceDto.PhysicalAddress = null;
            }

            // Hostname
            if (options.TryGetValue("includeHost", out include) && !include)
            {
                // Host name and serial number ignore the gdpr flag and are removed only by an
                // explicit false.
                deviceDto.Hostname = null;
            }

            // Serial
            if (options.TryGetValue("includeSerial", out include) && !include)
            {
                deviceDto.SerialNumber = null;
            }

            // Any alert going down or coming up sends the alerts message.
            if (diff.Downs.Count > 0 || diff.Ups.Count > 0)
            {
                s_logger.Info("Send web hook message because printer alerts changes");
				SendWebHookMessage("PrinterAlerts", deviceDto, newAlert);
            }
            // The break stops at the first changed level, so each category sends at most one
            // message per update, however many of its entries changed.
            foreach (var input in diff.Inputs)
            {
                if (input.PrevInput.PrtInputCurrentLevel
                    != input.NewInput.PrtInputCurrentLevel)
                {
                    s_logger.Info("Send web hook message because printer inputs changes");
                    SendWebHookMessage("PrinterInputs", deviceDto, newAlert);
                    break;
                }
            }
            foreach (var supplies in diff.Supplies)
            {
                if (supplies.PrevSupplies.PrtMarkerSuppliesLevel
                    != supplies.NewSupplies.PrtMarkerSuppliesLevel)
                {
                    s_logger.Info("Send web hook message because printer supplies changes");
                    SendWebHookMessage("PrinterSupplies", deviceDto, newAlert);
                    break;
                }
            }
            foreach (var supply in diff.FinSupplies)
            {
                if (supply.PrevFinSupply.FinSupplyCurrentLevel
                    != supply.NewFinSupply.FinSupplyCurrentLevel)
                {
                    s_logger.Info("Send web hook message because finisher supplies changes");
					SendWebHookMessage("FinisherSupply", deviceDto, newAlert);
                    break;
                }
            }
        }

        public void OnCompleted()
        {
        }

        public void OnError(Exception error)
        {
        }
        #endregion

        #region Private Methods
        private void SendWebHookMessage(string eventName, DeviceDTO deviceDto, PrinterStatusDto printerStatusDto)
        {
            // The content is a JSON object with device and state properties; the message is queued
            // here, not sent.
            var content = JsonConvert.SerializeObject(new
            {
                device  = deviceDto,
                state   = printerStatusDto
            });
            SendWebhookService.Instance.Enqueue(new WebHookMessage
            {
                Event = eventName,
                Content = content
            });
        }
        #endregion
    }
}
