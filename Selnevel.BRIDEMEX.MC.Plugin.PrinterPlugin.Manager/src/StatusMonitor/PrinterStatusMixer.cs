/*
 * Turns a printer's status JSON into a DeviceStatus snapshot. Along the way it records supply
 * levels, daily level history and predicted run-out dates, and stores the device's current alert
 * codes through NodeProvider. Mix first updates yields (AddDeviceYields, then AddYield per supply,
 * then GetRunout) and alerts, and then builds the returned snapshot according to the reported
 * status. AddDeviceYields and SetAlerts each open their own NodeProvider in a using block, and
 * AddDeviceYields hands its provider to every AddYield call. Update is called separately with the
 * new and previous snapshots and forwards them to a shared observable whose two observers are
 * attached in the static constructor.
 */
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using System;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using NLog;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.StatusMonitor
{
    public class PrinterStatusMixer : StatusMixer
    {
        private static Logger s_logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// One observable shared by every mixer instance; Update publishes to it, so all instances
        /// notify the same two observers.
        /// </summary>
        private static readonly PrinterStatusObservable s_statusUpateObservable = new PrinterStatusObservable();
        /// <summary>
        /// Written as the run-out date whenever the predicted run-out is 999 days or more,
        /// including when no prediction was made and runout keeps MAX_RUNOUT.
        /// </summary>
        private static DateTime DefaultRunout = new DateTime(9999, 11, 11);

        /// <summary>
        /// A static constructor runs once, before the type is first used, so each observer is
        /// subscribed once however many mixers are created.
        /// </summary>
        static PrinterStatusMixer()
        {
            s_statusUpateObservable.Subscribe(new PrinterStatusNotifyObserver());
            s_statusUpateObservable.Subscribe(new PrinterStatusObserverForWebHook());
        }

        /// <summary>
        /// Deserializes the JSON and persists yields and alerts before building the result. Up
        /// gives a full snapshot with alerts, Noresponse reuses the previous snapshot, and any
        /// other status gives a snapshot holding only the status.
        /// </summary>
        public override DeviceStatus Mix(Guid deviceId, string newStatusJson, DateTime receivedDate, DeviceStatus prevStatus)
        {
            var newStatus = new PrinterStatus(JsonConvert.DeserializeObject<PrinterStatusDto>(newStatusJson));

            AddDeviceYields(deviceId, newStatus);

            SetAlerts(deviceId, newStatus);

            switch (newStatus.Status)
            {
                case DevStatus.Up:
                    // With no previous snapshot prevAlerts is null, and IsSameAlerts then reports
                    // a change.
                    var prevAlerts = prevStatus?.GetAlerts<PrinterStatus>();
                    var statusOk = new DeviceStatus(deviceId, receivedDate)
                    {
                        Status = newStatus.Status,
                        Severity = newStatus.GetSeverityLevel(),
                        Training = newStatus.GetTrainingLevel(),
                        SameAsPrev = IsSameAlerts(prevAlerts, newStatus)
                    };
                    statusOk.SetAlerts(newStatus);
                    return statusOk;

                case DevStatus.Noresponse:
                    DeviceStatus deviceStatus;
                    if (prevStatus == null)
                    {
                        deviceStatus = new DeviceStatus(deviceId, receivedDate)
                        {
                            Status = DevStatus.Noresponse,
                            SameAsPrev = false
                        };
                    }
                    else
                    {
                        // The last known snapshot is returned unchanged in content, keeping its
                        // old status (for example Up) rather than Noresponse, and is flagged
                        // SameAsPrev so it reads as no change.
                        deviceStatus = prevStatus.Copy();
                        deviceStatus.Status = prevStatus.Status;
                        deviceStatus.SameAsPrev = true;
                    }
                    return deviceStatus;

                default:
                    // Comparing the enum with a null previous status gives false, so a first
                    // report is never marked SameAsPrev.
                    return new DeviceStatus(deviceId, receivedDate)
                    {
                        Status = newStatus.Status,
                        SameAsPrev = newStatus.Status == prevStatus?.Status
                    };
            }
        }

        /// <summary>
        /// Up replaces the stored alert codes, Noresponse leaves them as they were, and any other
        /// status passes null.
        /// </summary>
        private void SetAlerts(Guid deviceId, PrinterStatusDto status)
        {
            switch (status.Status)
            {
                case DevStatus.Up:
                    using (var provider = new NodeProvider())
                    {
                        // Codes are deduplicated, so alerts reporting codes 5, 5 and 8 are stored
                        // as 5 and 8. A null Alerts list passes null through the ?. chain.
                        provider.SetDeviceAlerts(deviceId, status.Alerts?.Select(a => a.PrtAlertCode).Distinct().ToArray());
                    }
                    break;

                case DevStatus.Noresponse:
                    break;

                default:
                    using (var provider = new NodeProvider())
                    {
                        provider.SetDeviceAlerts(deviceId, null);
                    }
                    break;
            }
        }
        /// <summary>
        /// Compares the two alert lists as multisets using IsSame. Each matched previous alert is
        /// removed from prevStatusDto.Alerts, so it cannot match twice. For example, previous [A,
        /// A, B] against new [A, B, B] has equal counts, but the second B finds no partner and the
        /// method returns false.
        /// </summary>
        private bool IsSameAlerts(PrinterStatusDto prevStatusDto, PrinterStatusDto newStatus)
        {
            if (prevStatusDto == null || prevStatusDto.Alerts.Count != newStatus.Alerts.Count)
            {
                return false;
            }

            foreach (var alert in newStatus.Alerts)
            {
                var same = prevStatusDto.Alerts.FirstOrDefault(a => a.IsSame(alert));
                if (same == null)
                {
                    return false;
                }
                prevStatusDto.Alerts.Remove(same);
            }

            return true;
        }

        /// <summary>
        /// Marker supplies get a "markerIndex:colorantIndex" key, deduplicated per type, and
        /// finisher supplies get keys from CreateFinSupplyIndex. Each supply is then passed to
        /// AddYield with the printer's life count.
        /// </summary>
        private void AddDeviceYields(Guid deviceId, PrinterStatus newStatus)
        {
            if (newStatus.Supplies == null)
            {
                return;
            }

            var discriminator = new HashSet<string>();
            using (var provider = new NodeProvider())
            {
                var count = CalculateCountAverage(deviceId, provider);
                foreach (var supply in newStatus.Supplies)
                {
                    var index = supply.PrtMarkerSuppliesMarkerIndex + ":" + supply.PrtMarkerSuppliesColorantIndex;
                    // The colorant name comes from the colorant entry whose
                    // PrtMarkerColorantMarkerIndex equals the supply's colorant index. If none
                    // matches, it falls back to the supply description, or "" when that is null.
                    var colorant = newStatus.Colors.FirstOrDefault(c => c.PrtMarkerColorantMarkerIndex == supply.PrtMarkerSuppliesColorantIndex)?.PrtMarkerColorantValue;
                    if (colorant == null)
                    {
                        colorant = supply.PrtMarkerSuppliesDescription ?? "";
                    }
                    var name = colorant;
                    var level = GetPerMille(supply.PrtMarkerSuppliesLevel, supply.PrtMarkerSuppliesMaxCapacity);
                    var type = ((MarkerSupplies.PrtMarkerSuppliesTypeTC)supply.PrtMarkerSuppliesType).ToString();

                    // A repeated type and index pair gets the first free numeric suffix. For
                    // example, two toner supplies both at "1:1" become "1:1" and "1:1#1", and a
                    // third becomes "1:1#2".
                    if (!discriminator.Add(type + "^" + index))
                    {
                        var suffix = 1;
                        while (!discriminator.Add(string.Format("{0}^{1}#{2}", type, index, suffix)))
                        {
                            suffix++;
                        }
                        index = string.Format("{0}#{1}", index, suffix);
                    }

                    AddYield(provider, deviceId, count, index, name, supply.PrtMarkerSuppliesMaxCapacity,
                            supply.PrtMarkerSuppliesLevel,
                            (MarkerSupplies.PrtMarkerSuppliesClassTC)supply.PrtMarkerSuppliesClass, type, newStatus.PrtMarkerLifeCount);
                }

                // Finisher keys are computed up front and align by position with FinSupplies,
                // which is why the loop reads the supply with ElementAt(s).
                var indice = CreateFinSupplyIndex(newStatus.FinSupplies);
                for (int s = 0, length = indice.Length; s < length; s++)
                {
                    var supply = newStatus.FinSupplies.ElementAt(s);
                    GetPerMille(supply.FinSupplyCurrentLevel, supply.FinSupplyMaxCapacity);
                    var type = ((MarkerSupplies.PrtMarkerSuppliesTypeTC)supply.FinSupplyType).ToString();

                    AddYield(provider, deviceId, count, indice[s], supply.FinSupplyDescription, supply.FinSupplyMaxCapacity, supply.FinSupplyCurrentLevel,
                             (MarkerSupplies.PrtMarkerSuppliesClassTC)supply.FinSupplyClass, type, newStatus.PrtMarkerLifeCount);
                }
            }
        }

        /// <summary>
        /// Builds "deviceIndex:type:n" keys, where n counts from 1 within each device and type
        /// pair. For example, two supplies of type 8 on device 1 give "1:8:1" and "1:8:2". Unlike
        /// marker keys, every finisher key carries the counter.
        /// </summary>
        private string[] CreateFinSupplyIndex(ICollection<FinisherSupplyDto> supplies)
        {
            var result = new List<string>();
            var offsets = new Dictionary<string, int>();

            foreach (var supply in supplies)
            {
                var key = $"{supply.FinSupplyDeviceIndex}:{supply.FinSupplyType}";
                if (!offsets.ContainsKey(key))
                {
                    offsets[key] = 1;
                }
                result.Add($"{key}:{offsets[key]}");
                offsets[key] += 1;
            }

            return result.ToArray();
        }

        /// <summary>
        /// Only consumed supplies and filled receptacles are tracked. Stores one daily level row
        /// when the level is valid and changed, refreshes the yield record, and writes a run-out
        /// date, predicted only when the level is 100 per mille or lower.
        /// </summary>
        private void AddYield(NodeProvider provider, Guid deviceId, double average, string index, string name, int max, int current,
            MarkerSupplies.PrtMarkerSuppliesClassTC klass, string type, UInt32 lifecount)
        {
            var perMille = GetPerMille(current, max);
            var recalc = true;

            // Other supply classes return here, before any provider call.
            if (klass != MarkerSupplies.PrtMarkerSuppliesClassTC.supplyThatIsConsumed &&
                klass != MarkerSupplies.PrtMarkerSuppliesClassTC.receptacleThatIsFilled)
            {
                return;
            }

            var runout = MAX_RUNOUT;
            var yield = provider.GetDeviceYield(deviceId, type, index);
            var daily = new DeviceDailyYield()
            {
                DeviceId = deviceId,
                Type = type,
                Index = index,
                Name = name,
                At = DateTime.UtcNow.Date,
                PerMille = perMille
            };

            // On a first sighting a daily row is saved when the level is known, but no run-out is
            // predicted, so the date written is DefaultRunout.
            if (yield == null)
            {
                yield = new DeviceYield(deviceId, type, name, index, recalc);
                if (perMille >= 0)
                {
                    provider.SetDeviceDailyYield(daily);
                }
            }
            else
            {
                yield.Name = name;
                // A daily row is written only when the level is valid and either the stored sample
                // is from an earlier day or the level changed. This keeps repeated identical
                // reports from adding rows.
                if (daily.PerMille >= 0 && (yield.At.Date != DateTime.UtcNow.Date || yield.PerMille != perMille))
                {
                    provider.SetDeviceDailyYield(daily);

                    // 100 per mille means 10% remaining. Above that, runout stays MAX_RUNOUT and
                    // DefaultRunout is written.
                    if (daily.PerMille <= 100)
                    {
                        // The last 90 days of daily rows feed the fit, and the fractional days are
                        // floored, so a fit of 5.7 becomes 5.
                        runout = Math.Floor(GetRunout(provider.GetDeviceDailyYields(deviceId, type, index, DateTime.UtcNow.AddDays(-90).Date)));
                        s_logger.Debug("{0} {1} {2} {3} will be runout after {4} days.", deviceId, type, index, name, runout);
                    }
                }
            }

            yield.Max = max;
            yield.AddSample(current, (long)lifecount, perMille);
            provider.SetDeviceYield(yield);

            // Any runout below 999, including a negative fit, is written as today plus that many
            // days. For example, 5 gives a date five days ahead.
            provider.UpdateDeviceYieldRunout(deviceId, type, index, (runout < 999) ? DateTime.UtcNow.AddDays(runout).Date : DefaultRunout);
        }

        private static readonly int MINIMUM_SAMPLES = 5;
        private static readonly double MAX_RUNOUT = 1000;
        /// <summary>
        /// Predicts the number of days until the level reaches zero by fitting a line through the
        /// recent uninterrupted consumption run. Returns MAX_RUNOUT when the data is empty, too
        /// short or flat.
        /// </summary>
        private static double GetRunout(IEnumerable<DeviceDailyYield> data)
        {
            if (data == null || !data.Any())
            {
                return MAX_RUNOUT;
            }

            var today = DateTime.UtcNow.Date;
            // the latest data
            var beginWith = data.ElementAt(0).PerMille;
            var deltas = new List<double>();
            var days = new List<double>();

            // Walking from the latest row backwards, levels must not fall. A drop means an
            // earlier, lower level before a refill, so collection stops there. Days are offsets
            // from today and are zero or negative.
            foreach (var d in data)
            {
                var level = d.PerMille;
                if (level < beginWith)
                {
                    break;
                }
                deltas.Add(level);
                days.Add((d.At - today).Days);
                beginWith = level;
            }

            // Fewer than five points, or equal first and last levels (no consumption), cannot give
            // a usable slope.
            if (deltas.Count() < MINIMUM_SAMPLES || deltas.ElementAt(0) == deltas.ElementAt(deltas.Count() - 1))
            {
                return MAX_RUNOUT;
            }

            // Fits day = a + b·level, and Item1 is the intercept a, the day at which the level
            // reaches zero. For example, level 100 today and 120 yesterday give b = -0.05 and a =
            // 5, so empty in 5 days.
            var line = Fit.Line(deltas.ToArray(), days.ToArray());
            // A printer that is already empty reports 0 days rather than a positive intercept.
            if (line.Item1 > 0 && deltas.ElementAt(0) == 0)
            {
                return 0;
            }
            return line.Item1;
        }

        #region Counting Logic

        private const double EffectiveAverage = 30.0;
        private const double AverageCoefficient = 0.2;
        private const double OutlierLevel = 0.025;
        private const int MinimumCountsRequred = 10;

        /// <summary>
        /// Integer per-mille with truncation: current 50 and max 200 give 250, and 1 of 3 gives
        /// 333. A negative current is passed through unchanged, and a non-positive max with a valid
        /// current gives -1.
        /// </summary>
        private static int GetPerMille(int current, int max)
        {
            return (0 <= current && 0 < max) ? (current * 1000) / max : (current < 0 ? current : -1);
        }

        public static double GetDaysRemain(double average, double estimation)
        {
            return -1;
        }

        public static double CalculateCountAverage(Guid deviceId, NodeProvider provider)
        {
            return -1;
        }

        public static double CalculateEstimationCount(DeviceYield yield, long lifecount)
        {
            return -1;
        }
        #endregion

        /// <summary>
        /// Publishes the transition to both observers subscribed in the static constructor.
        /// </summary>
        public override void Update(Guid deviceId, DeviceStatus newStatus, DeviceStatus prevStatus)
        {
            s_statusUpateObservable.Update(new PrinterStatusUpdate(deviceId, newStatus, prevStatus));
        }
    }
}
