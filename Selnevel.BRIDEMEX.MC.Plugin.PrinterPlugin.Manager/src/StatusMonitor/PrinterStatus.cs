/*
 * Models one polled printer status and compares two successive polls. PrinterStatus extends the
 * status DTO with two ways to build it (a copy of an existing DTO, or a placeholder holding only a
 * device status) and with conversions for the UI and popups. PrinterStatusDiff takes a new and a
 * previous PrinterStatus and sorts their alerts into raised (Ups), cleared (Downs) and persisting
 * (Flats). It also pairs inputs, marker supplies and finisher supplies by index, so each pair
 * holds both the old and the new value. Building the diff writes DevStatus.Up into the new
 * status's Status when the previous poll reported the same Status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.StatusMonitor
{
    public class PrinterStatus : PrinterStatusDto, IDeviceAlerts
    {
        /// <summary>
        /// Same category string that the notification observer uses when it loads rules and
        /// subscribes to rule changes.
        /// </summary>
        public const string RuleCategory = "PrinterStatusMonitor";

        public PrinterStatus()
        {

        }

        /// <summary>
        /// Uses reflection to copy, from src, every public instance field and every writable public
        /// property declared on or inherited by PrinterStatusDto; read-only properties keep their
        /// defaults.
        /// </summary>
        public PrinterStatus(PrinterStatusDto src)
        {
            foreach(var field in typeof(PrinterStatusDto).GetFields(BindingFlags.Public|BindingFlags.Instance))
            {
                field.SetValue(this, field.GetValue(src));
            }
            foreach(var p in typeof(PrinterStatusDto).GetProperties(BindingFlags.Public|BindingFlags.Instance).Where(f=>f.CanWrite))
            {
                p.SetValue(this, p.GetValue(src));
            }
        }

        /// <summary>
        /// Builds a placeholder that has only a device status: every collection is empty rather
        /// than null and every counter is zero, so code enumerating it finds no entries instead of
        /// null.
        /// </summary>
        public PrinterStatus(DevStatus status)
        {
            Status = status;
            
            SysUpTime = 0;
            Alerts = Array.Empty<AlertDto>();
            Inputs = Array.Empty<InputDto>();
            Supplies = Array.Empty<MarkerSuppliesDto>();
            Colors = Array.Empty<ColorantDto>();
            FinSupplies = Array.Empty<FinisherSupplyDto>();
            PrtMarkerLifeCount = 0;
            PrtMarkerCounterUnit = 0;
            ConsoleDisplayContents = Array.Empty<string>();
            ServiceCall = null;
            UnitCodes = Array.Empty<string>();
        }

        /// <summary>
        /// Joins the warnings, then the errors, one per line and skipping null or empty texts; for
        /// example, warnings "Low toner" and "" with error "Jam" give "Low toner" and "Jam" on two
        /// lines.
        /// </summary>
        public object ConvertToPopUpMsg()
        {
            var uiStatusForPopup = new PrinterUIStatusForPopup(Alerts);
            return string.Join("\n", uiStatusForPopup.Warnings.Concat(uiStatusForPopup.Errors).Where(msg => !string.IsNullOrEmpty(msg)));
        }

        public object ConvertToUIModel()
        {
            return new PrinterUIStatus(this);
        }
    }

    /// <summary>
    /// Result of comparing a new poll with the previous one for one printer; all the work happens
    /// in the constructor, and the results are exposed read-only.
    /// </summary>
    public class PrinterStatusDiff
    {
        /// <summary>
        /// Shared empty array used when a status or its alert list is null, so the alert
        /// comparisons always have a collection to work on.
        /// </summary>
        private static AlertDto[] NoAlerts = Array.Empty<AlertDto>();
        /// <summary>
        /// Pairs the new and previous versions of the same entry; the subclasses only add
        /// domain-named aliases for New and Prev.
        /// </summary>
        public class NewPrev<T>
            where T:class
        {
            public NewPrev(T _new, T _prev)
            {
                New = _new;
                Prev = _prev;
            }

            public T New { get; }

            public T Prev { get; }
        }

        public class Flat : NewPrev<AlertDto>
        {
            public Flat(AlertDto _new, AlertDto _prev) : base(_new, _prev)
            {

            }

            public AlertDto NewAlert => New;
            public AlertDto PrevAlert => Prev;
        }

        public class Input : NewPrev<InputDto>
        {
            public Input(InputDto _new, InputDto _prev) : base(_new, _prev)
            {

            }

            public InputDto NewInput => New;
            public InputDto PrevInput => Prev;
        }

        public class MarkerSupplies : NewPrev<MarkerSuppliesDto>
        {
            public MarkerSupplies(MarkerSuppliesDto _new, MarkerSuppliesDto _prev) : base(_new, _prev)
            {

            }

            public MarkerSuppliesDto NewSupplies => New;
            public MarkerSuppliesDto PrevSupplies => Prev;
        }

        public class FinisherSupply : NewPrev<FinisherSupplyDto>
        {
            public FinisherSupply(FinisherSupplyDto _new, FinisherSupplyDto _prev) : base(_new, _prev)
            {

            }

            public FinisherSupplyDto NewFinSupply => New;
            public FinisherSupplyDto PrevFinSupply => Prev;
        }

        public PrinterDevice.Model.Printer Printer { get; private set; }
        public PrinterStatus PrevStatus { get; private set; }
        public PrinterStatus NewStatus { get; private set; }

        public DevStatus Status { get; private set; }
        public ICollection<AlertDto> Ups { get; private set; }
        public ICollection<AlertDto> Downs { get; private set; }
        public ICollection<Flat> Flats { get; private set; }
        public ICollection<Input> Inputs { get; private set; }
        public ICollection<MarkerSupplies> Supplies { get; private set; }
        public ICollection<FinisherSupply> FinSupplies { get; private set; }

        public PrinterStatusDiff(PrinterDevice.Model.Printer printer, PrinterStatus newStatus, PrinterStatus prevStatus)
        {
            Status = newStatus.Status;
            var news = newStatus?.Alerts ?? NoAlerts;
            var prevs = prevStatus?.Alerts ?? NoAlerts;
            Printer = printer;
            NewStatus = newStatus;
            PrevStatus = prevStatus;

            // Flats must be computed first because Ups and Downs are whatever it leaves unpaired:
            // Ups are new alerts with no previous counterpart, and Downs are previous alerts that
            // no longer appear. Except also drops duplicates that are equal under AlertDto's
            // equality.
            Flats = MakeFlats(news, prevs);
            Ups = news.Except(Flats.Select(f => f.New)).ToList();
            Downs = prevs.Except(Flats.Select(f => f.Prev)).ToList();
            // An input or supply is paired only when it is present in both polls; an entry found
            // in just one poll does not appear in these collections.
            Inputs = MakeInputs(newStatus?.Inputs, prevStatus?.Inputs);
            Supplies = MakeSupplies(newStatus?.Supplies, prevStatus?.Supplies);
            FinSupplies = MakeFinSupplies(NewStatus?.FinSupplies, prevStatus?.FinSupplies);
            if (prevStatus != null && prevStatus.Status==newStatus.Status)
            {
                // The status should not be changed if prev status is just polled the same one.
                NewStatus.Status = DevStatus.Up;
            }
        }

        /// <summary>
        /// For each new alert, takes the first previous alert that IsSame matches and that is not
        /// already paired, so each previous alert is used at most once. Example: new alerts A and B
        /// both match the single previous alert P; A pairs with P, B finds P taken, stays unpaired
        /// and ends up in Ups.
        /// </summary>
        static ICollection<Flat> MakeFlats(ICollection<AlertDto> news, ICollection<AlertDto> prevs)
        {
            var r = new List<Flat>();
            if (news != null && prevs != null && news.Count > 0 && prevs.Count > 0)
            {
                foreach (var n in news)
                {
                    foreach (var p in prevs)
                    {
                        if (n.IsSame(p))
                        {
                            if (!r.Any(f => f.Prev == p)) // prev no dup.
                            {
                                r.Add(new Flat(n, p));
                                break;
                            }
                        }
                    }
                }
            }
            return r;
        }

        /// <summary>
        /// Pairs each new input with the first previous input that has the same PrtInputIndex;
        /// returns an empty list when either side is null or empty.
        /// </summary>
        ICollection<Input> MakeInputs(ICollection<InputDto> news, ICollection<InputDto> prevs)
        {
            if (news == null || prevs == null || news.Count == 0 || prevs.Count == 0)
            {
                return new List<Input>();
            }
            return news.Aggregate(new List<Input>(), (l, n) => {
                var prev = prevs.FirstOrDefault(x => x.PrtInputIndex == n.PrtInputIndex);
                if (prev != null)
                {
                    l.Add(new Input(n, prev));
                }
                return l;
            });
        }

        /// <summary>
        /// Same pairing as MakeInputs, keyed on PrtMarkerSuppliesIndex.
        /// </summary>
        ICollection<MarkerSupplies> MakeSupplies(ICollection<MarkerSuppliesDto> news, ICollection<MarkerSuppliesDto> prevs)
        {
            if(news==null || prevs ==null || news.Count==0 || prevs.Count==0)
            {
                return new List<MarkerSupplies>();
            }
            return news.Aggregate(new List<MarkerSupplies>(), (l, n) => {
                    var prev = prevs.FirstOrDefault(x => x.PrtMarkerSuppliesIndex == n.PrtMarkerSuppliesIndex);
                    if (prev != null)
                    {
                        l.Add(new MarkerSupplies(n, prev));
                    }
                    return l;
                });
        }

        /// <summary>
        /// Same pairing as MakeInputs, keyed on FinSupplyIndex.
        /// </summary>
        ICollection<FinisherSupply> MakeFinSupplies(ICollection<FinisherSupplyDto> news, ICollection<FinisherSupplyDto> prevs)
        {
            if (news == null || prevs == null || news.Count == 0 || prevs.Count == 0)
            {
                return new List<FinisherSupply>();
            }
            return news.Aggregate(new List<FinisherSupply>(), (l, n) => {
                var prev = prevs.FirstOrDefault(x => x.FinSupplyIndex == n.FinSupplyIndex);
                if (prev != null)
                {
                    l.Add(new FinisherSupply(n, prev));
                }
                return l;
            });
        }
    }
}
