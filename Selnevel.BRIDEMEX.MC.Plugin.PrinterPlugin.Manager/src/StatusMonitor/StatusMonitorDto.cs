/*
 * Turns printer DTOs for marker supplies, input trays and finisher supplies into JSON-ready
 * objects whose enum fields serialize as member names through StringEnumConverter. Constructors
 * copy plain values and cast raw integers to the nested enums, and three values are derived on the
 * way. A colorant name is looked up in a colorant list, a media name comes from
 * InputPaper.GetPaperName, and an input status integer is split into a list of status codes.
 * FinisherSupply reuses the enum types declared inside MarkerSupplies, so both kinds of supply
 * share one set of class, type and unit names.
 */
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.StatusMonitor
{
    public class MarkerSupplies
    {
        /// <summary>
        /// The colorant name is resolved once here, so the colorant list passed in must already
        /// hold the entries for this supply.
        /// </summary>
        public MarkerSupplies(MarkerSuppliesDto i_markerSupplies, ICollection<ColorantDto> i_colorant)
        {
            PrtMarkerSuppliesIndex = i_markerSupplies.PrtMarkerSuppliesIndex;
            PrtMarkerSuppliesColorant = GetColorant(i_markerSupplies.PrtMarkerSuppliesColorantIndex, i_colorant);
            // Enum casts in C# are unchecked: a raw value with no matching member, such as 2 for
            // the class, is kept as a bare number rather than rejected.
            PrtMarkerSuppliesClass = (PrtMarkerSuppliesClassTC)i_markerSupplies.PrtMarkerSuppliesClass;
            PrtMarkerSuppliesType = (PrtMarkerSuppliesTypeTC)i_markerSupplies.PrtMarkerSuppliesType;
            PrtMarkerSuppliesSupplyUnit = (PrtMarkerSuppliesSupplyUnitTC)i_markerSupplies.PrtMarkerSuppliesSupplyUnit;
            PrtMarkerSuppliesMaxCapacity = i_markerSupplies.PrtMarkerSuppliesMaxCapacity;
            PrtMarkerSuppliesLevel = i_markerSupplies.PrtMarkerSuppliesLevel;
            PrtMarkerSuppliesDescription = i_markerSupplies.PrtMarkerSuppliesDescription;
        }
        private string GetColorant(int i_colorantIndex, ICollection<ColorantDto> i_colorant)
        {
            // Index 0 stands for no colorant and yields an empty string without touching the list.
            if(i_colorantIndex == 0)
            {
                return "";
            }
            try
            {
                // Matches the index against PrtMarkerColorantMarkerIndex and takes the first hit
                // in enumeration order, and First throws InvalidOperationException when nothing
                // matches, which is turned into an empty string below; for example, index 2
                // against entries with indices 1 and 3 gives "".
                return i_colorant.First(c => c.PrtMarkerColorantMarkerIndex == i_colorantIndex).PrtMarkerColorantValue;
            }
            catch(System.InvalidOperationException)
            {
                return "";
            }
        }
        [JsonProperty("prtMarkerSuppliesIndex")]
        public int PrtMarkerSuppliesIndex { get; set; }
        [JsonProperty("prtMarkerSuppliesColorant")]
        public string PrtMarkerSuppliesColorant { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty("prtMarkerSuppliesClass")]
        public PrtMarkerSuppliesClassTC PrtMarkerSuppliesClass { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty("prtMarkerSuppliesType")]
        public PrtMarkerSuppliesTypeTC PrtMarkerSuppliesType { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty("prtMarkerSuppliesSupplyUnit")]
        public PrtMarkerSuppliesSupplyUnitTC PrtMarkerSuppliesSupplyUnit { get; set; }
        [JsonProperty("prtMarkerSuppliesMaxCapacity")]
        public int PrtMarkerSuppliesMaxCapacity { get; set; }
        [JsonProperty("prtMarkerSuppliesLevel")]
        public int PrtMarkerSuppliesLevel { get; set; }
        [JsonProperty("prtMarkerSuppliesDescription")]
        public string PrtMarkerSuppliesDescription { get; set; }
        /// <summary>
        /// The values are the raw numbers the DTO carries, with gaps where no name is defined, so
        /// the cast in the constructor lands on a name only for the listed numbers.
        /// </summary>
        public enum PrtMarkerSuppliesClassTC
        {
            other = 1,
            supplyThatIsConsumed = 3,
            receptacleThatIsFilled = 4
        };
        public enum PrtMarkerSuppliesSupplyUnitTC
        {
            other = 1,
            unknown = 2,
            tenThousandthsOfInches = 3,
            micrometers = 4,
            impressions = 7,
            sheets = 8,
            hours = 11,
            thousandthsOfOunces = 12,
            tenthsOfGrams = 13,
            hundrethsOfFluidOunces = 14,
            tenthsOfMilliliters = 15,
            feet = 16,
            meters = 17,
            items = 18,
            percent = 19
        };
        public enum PrtMarkerSuppliesTypeTC
        {
            other = 1,
            unknown = 2,
            toner = 3,
            wasteToner = 4,
            ink = 5,
            inkCartridge = 6,
            inkRibbon = 7,
            wasteInk = 8,
            opc = 9,
            developer = 10,
            fuserOil = 11,
            solidWax = 12,
            ribbonWax = 13,
            wasteWax = 14,
            fuser = 15,
            coronaWire = 16,
            fuserOilWick = 17,
            cleanerUnit = 18,
            fuserCleaningPad = 19,
            transferUnit = 20,
            tonerCartridge = 21,
            fuserOiler = 22,
            water = 23,
            wasteWater = 24,
            glueWaterAdditive = 25,
            wastePaper = 26,
            bindingSupply = 27,
            bandingSupply =28,
            stitchingWire = 29,
            shrinkWrap = 30,
            paperWrap = 31,
            staples = 32,
            inserts = 33,
            covers = 34
        };
    }
    /// <summary>
    /// Describes one input tray, with its paper name and its status list computed at construction
    /// from the raw DTO.
    /// </summary>
    public class Input
    {
        public Input(InputDto i_input)
        {
            PrtInputIndex = i_input.PrtInputIndex;
            PrtInputType = (PrtInputTypeTC)i_input.PrtInputType;
            // Both declared dimensions, the dimension unit and the tray type go to
            // InputPaper.GetPaperName, and the unit enum only names 3 and 4, so other unit numbers
            // pass through as bare values.
            PrtInputMedia = InputPaper.GetPaperName(i_input.PrtInputMediaDimXFeedDirDeclared, i_input.PrtInputMediaDimFeedDirDeclared, (PrtMediaUnitTC)i_input.PrtInputDimUnit, (PrtInputTypeTC)i_input.PrtInputType);
            PrtInputCapacityUnit = (PrtCapacityUnitTC)i_input.PrtInputCapacityUnit;
            PrtInputMaxCapacity = i_input.PrtInputMaxCapacity;
            PrtInputCurrentLevel = i_input.PrtInputCurrentLevel;
            PrtInputStatus = ConvertToSubUnitStatus(i_input.PrtInputStatus);
            PrtInputName = i_input.PrtInputName;
        }

        /// <summary>
        /// Zero gives a single NoError, and otherwise the flag bits 64, 32, 16 and 8 are tested in
        /// that order and added, followed by the value of the low three bits. For example, 44
        /// (32+8+4) gives StateIsOffLine, NonCriticalAlerts, AvailableAndActive, while 8 gives
        /// NonCriticalAlerts then NoError, because its low bits are 0.
        /// </summary>
        private ICollection<PrtSubUnitStatusTC> ConvertToSubUnitStatus(int i_status)
        {
            if(i_status == 0)
            {
                return new[] { PrtSubUnitStatusTC.NoError };
            }
            var statusList = new List<PrtSubUnitStatusTC>();
            void flag (PrtSubUnitStatusTC tc)
            {
                // Comparing with the flag value, not just testing for non-zero, requires every bit
                // of tc to be set; each flag passed here is a single bit, so the two tests agree.
                if((i_status & (int)tc) == (int)tc)
                {
                    statusList.Add(tc);
                }
            }
            flag(PrtSubUnitStatusTC.TransitioningToIntendedState);
            flag(PrtSubUnitStatusTC.StateIsOffLine);
            flag(PrtSubUnitStatusTC.CriticalAlerts);
            flag(PrtSubUnitStatusTC.NonCriticalAlerts);
            // Masking with 7 keeps bits 0 to 2, whose values 0 to 6 map to availability members,
            // while 7 has no member and stays a bare number; bits above 64 are ignored entirely.
            var status = i_status & 7;
            statusList.Add((PrtSubUnitStatusTC)status);
            return statusList;
        }
        [JsonProperty("prtInputIndex")]
        public int PrtInputIndex { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty("prtInputType")]
        public PrtInputTypeTC PrtInputType { get; set; }
        [JsonProperty("prtInputMedia")]
        public string PrtInputMedia { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty("prtInputCapacityUnit")]
        public PrtCapacityUnitTC PrtInputCapacityUnit { get; set; }
        [JsonProperty("prtInputMaxCapacity")]
        public int PrtInputMaxCapacity { get; set; }
        [JsonProperty("prtInputCurrentLevel")]
        public int PrtInputCurrentLevel { get; set; }
        /// <summary>
        /// ItemConverterType applies the string converter to each element, so the status list
        /// serializes as an array of names.
        /// </summary>
        [JsonProperty("prtInputStatus", ItemConverterType = typeof(StringEnumConverter))]
        public ICollection<PrtSubUnitStatusTC> PrtInputStatus { get; set; }
        [JsonProperty("prtInputName")]
        public string PrtInputName { get; set; }

        /// <summary>
        /// Holds a subset of the marker supply unit numbers, with the same values, so a capacity
        /// unit outside this subset is kept as a bare number.
        /// </summary>
        public enum PrtCapacityUnitTC
        {
            other = 1,
            unknown = 2,
            tenThousandthsOfInches = 3,
            micrometers = 4,
            sheets = 8,
            feet = 16,
            meters = 17,
            items = 18,
            percent = 19
        };

        public enum PrtInputTypeTC
        {
            other = 1,
            unknown = 2,
            sheetFeedAutoRemovableTray = 3,
            sheetFeedAutoNonRemovableTray = 4,
            sheetFeedManual = 5,
            continuousRoll = 6,
            continuousFanFold = 7
        };

        public enum PrtMediaUnitTC
        {
            tenThousandthsOfInches = 3,
            micrometers = 4
        };
        /// <summary>
        /// The members mix three-bit availability codes 0 to 6 with single-bit flags 8 to 64, so a
        /// raw status cannot be cast to one member directly and is decomposed by
        /// ConvertToSubUnitStatus.
        /// </summary>
        public enum PrtSubUnitStatusTC
        {
            NoError = 0,
            AvailableAndStandby = 2,
            AvailableAndActive = 4,
            AvailableAndBusy = 6,
            UnavailableAndOnRequest = 1,
            UnavailableBecauseBroken = 3,
            Unknown = 5,
            NonCriticalAlerts = 8,
            CriticalAlerts = 16,
            StateIsOffLine = 32,
            TransitioningToIntendedState = 64,
        };
    }
    /// <summary>
    /// Casts the raw class, type and unit through the MarkerSupplies enums, so finisher supplies
    /// use the same numbers and serialized names as marker supplies.
    /// </summary>
    public class FinisherSupply
    {
        public FinisherSupply(FinisherSupplyDto i_finSupply)
        {
            FinSupplyIndex = i_finSupply.FinSupplyIndex;
            FinSupplyDeviceIndex = i_finSupply.FinSupplyDeviceIndex;
            // Like the marker supply casts, these casts are unchecked, and a finisher code with no
            // member serializes as its number.
            FinSupplyClass = (MarkerSupplies.PrtMarkerSuppliesClassTC)i_finSupply.FinSupplyClass;
            FinSupplyType = (MarkerSupplies.PrtMarkerSuppliesTypeTC)i_finSupply.FinSupplyType;
            FinSupplyUnit = (MarkerSupplies.PrtMarkerSuppliesSupplyUnitTC)i_finSupply.FinSupplyUnit;
            FinSupplyMaxCapacity = i_finSupply.FinSupplyMaxCapacity;
            FinSupplyCurrentLevel = i_finSupply.FinSupplyCurrentLevel;
            FinSupplyDescription = i_finSupply.FinSupplyDescription;
        }
        [JsonProperty("finSupplyIndex")]
        public int FinSupplyIndex { get; set; }
        [JsonProperty("finSupplyDeviceIndex")]
        public int FinSupplyDeviceIndex { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty("finSupplyClass")]
        public MarkerSupplies.PrtMarkerSuppliesClassTC FinSupplyClass { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty("finSupplyType")]
        public MarkerSupplies.PrtMarkerSuppliesTypeTC FinSupplyType { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty("finSupplyUnit")]
        public MarkerSupplies.PrtMarkerSuppliesSupplyUnitTC FinSupplyUnit { get; set; }
        [JsonProperty("finSupplyMaxCapacity")]
        public int FinSupplyMaxCapacity { get; set; }
        [JsonProperty("finSupplyCurrentLevel")]
        public int FinSupplyCurrentLevel { get; set; }
        [JsonProperty("finSupplyDescription")]
        public string FinSupplyDescription { get; set; }
    }
}
