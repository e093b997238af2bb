using static Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.StatusMonitor.Input;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using static Selnevel.BRIDEMEX.MC.Commons.CustomJsonConverter.JsonHelper;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.StatusMonitor
{
    internal class InputPaperSize
    {
        #region Properties

        public string Name { get; set; }
        public Int32 Height { get; set; }
        public Int32 Width { get; set; }

        #endregion
    }

    public static class InputPaper
    {
        #region Memebers
        /// <summary>
        /// Loaded once when the type is first used, from every *.json file in the resource folder
        /// under the application base directory. Every lookup below depends on this collection.
        /// </summary>
        static ICollection<InputPaperSize> m_StandardPaperSizes = GetInputPaperSizes();
        const string FormatUnknownSize = "{0:0.##} {2} x {1:0.##} {2}";
        const string FormatUnknownWidth = "{0:0.##} {1}";
        const string PaperSizePath = "resource";
        const Int32 PercentMergin = 1;

        private static ICollection<InputPaperSize> GetInputPaperSizes()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, PaperSizePath);
            return FromFilesMultiple<InputPaperSize>(path, "*.json");
        }
        #endregion

        #region Functions

        /// <summary>
        /// Return text representing Paper Size in various forms:
        /// If size is 210 x 297 we will return A4
        /// If size is not standard but with known units we will represent it in mm or in according to the unit
        /// If size is completely custom we will represent it in NUMBER x NUMBER
        /// </summary>
        /// <param name="Width"></param>
        /// <param name="Height"></param>
        /// <param name="Unit"></param>
        /// <returns></returns>
        public static String GetPaperName(Int32 width, Int32 height, PrtMediaUnitTC unit, PrtInputTypeTC type)
        {
            if (type == PrtInputTypeTC.continuousFanFold || type == PrtInputTypeTC.continuousRoll)
            {
                return GetPaperWidth(width, unit);
            }
            return GetPaperName(width, height, unit);
        }

        /// <summary>
        /// Return text representing Paper Size in various forms:
        /// If size is 210 x 297 we will return A4
        /// If size is not standard but with known units we will represent it in mm or in according to the unit
        /// If size is completely custom we will represent a NUMBER x NUMBER
        /// </summary>
        /// <param name="Width"></param>
        /// <param name="Height"></param>
        /// <param name="Unit"></param>
        /// <returns></returns>
        private static String GetPaperName(Int32 width, Int32 height, PrtMediaUnitTC unit)
        {
            Int32 h, w;
            //Calculate the unit multiplier
            Double mul = 1;
            // Both known units are scaled to one common scale so they can be compared with the
            // stored sizes. One inch is 25400 micrometers x 0.1 = 2540, and also 10000
            // ten-thousandths x 0.254 = 2540.
            if (unit == PrtMediaUnitTC.micrometers)
                mul = 0.1;
            else if (unit == PrtMediaUnitTC.tenThousandthsOfInches)
                mul = 0.254;
            else
                return width.ToString() + " x " + height.ToString();

            try
            {
                h = height;
                w = width;
                if (height < width)
                {
                    h = width;
                    w = height;
                }

                // Orientation is ignored: h always holds the longer side, so 297 x 210 and 210 x
                // 297 match the same entry.
                return m_StandardPaperSizes.First(p => WithinMergins(p.Height, (Int32)(h * mul)) && WithinMergins(p.Width, (Int32)(w * mul))).Name;
            }
            catch (InvalidOperationException)
            {
                // Both the width and the height are printed from the raw values, not the scaled
                // ones. For example, 100000 micrometers prints as 100 mm.
                if (unit == PrtMediaUnitTC.micrometers)
                    return String.Format(FormatUnknownSize, width / (Double)1000, height / (Double)1000, "mm");
                else
                    return String.Format(FormatUnknownSize, width / (Double)10000, height / (Double)10000, "in");
            }
        }

        /// <summary>
        /// Return text representing Paper width in various forms:
        /// If width is 6 we will return w6
        /// If width is 296 we will return 296 mm
        /// If width is 3.5 we will return 3.5 in
        /// and if it's completely unknown:
        /// If unit is mm we will return E.G. 123 mm
        /// If unit is in we will return E.G. 4.5 in
        /// </summary>
        /// <param name="Width"></param>
        /// <param name="Unit"></param>
        /// <returns></returns>
        private static String GetPaperWidth(Int32 width, PrtMediaUnitTC unit)
        {
            //Calculate the unit multiplier
            Double mul = 1;
            if (unit == PrtMediaUnitTC.micrometers)
                mul = 0.1;
            else if (unit == PrtMediaUnitTC.tenThousandthsOfInches)
                mul = 0.254;
            else
                return width.ToString();

            try
            {

                // Rolls and fan-fold paper have no fixed length, so only the width is matched
                // against the standard sizes.
                return m_StandardPaperSizes.First(p => WithinMergins(p.Width, (Int32)(width * mul))).Name;
            }
            catch (InvalidOperationException)
            {
                // Only micrometers can reach the else branch, because every other unit has already
                // returned.
                if (unit == PrtMediaUnitTC.tenThousandthsOfInches)
                    return String.Format(FormatUnknownWidth, width / (Double)10000, "in");
                else
                {
                    // Micrometers divided by 254 gives hundredths of an inch. For example, 88900 /
                    // 254 = 350, which is whole, so it prints as 3.5 in; otherwise it prints in
                    // mm.
                    var res = width / (Double)254;
                    if (String.Format("{0:0.00}", res).EndsWith(".00"))
                        return String.Format(FormatUnknownWidth, res / (Double)100, "in");
                    else
                        return String.Format(FormatUnknownWidth, width / (Double)1000, "mm");
                }
            }
        }

        /// <summary>
        /// Return true if real size is within 1% of expected
        /// </summary>
        /// <param name="expected"></param>
        /// <param name="real"></param>
        /// <returns></returns>
        private static Boolean WithinMergins(Int32 expected, Int64 real)
        {
            //Multiply values by 100 to avoid doubles representation problems, we only need an approximation
            Int64 actual = real * 100;
            Int64 higher = expected * 100, lower = expected;

            // This is true when actual is strictly within expected*100 ± expected, which is ±1%.
            // For expected 2100, real must be from 2080 to 2120.
            return (higher - lower < actual && actual < higher + lower);
        }

        #endregion
    }
}
