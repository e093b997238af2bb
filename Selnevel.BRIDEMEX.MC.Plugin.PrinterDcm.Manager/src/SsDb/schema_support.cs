/*
 * Converts raw setting values, given as decimal or hex strings or as byte slices, into display
 * text. The two GetConverter lookups pick a converter by its type name. They drop spaces, put an
 * underscore before a name that starts with a digit, and fall back to an echo converter.
 * StructConverter decodes a hex string into bytes and cuts it into fields using layout rows from
 * DbAccessor. It converts each field and attaches a localized name, unit and alias. Hooker classes
 * take a raw string in PreHook, where they may return null, and a sequence of models in PostHook,
 * which they filter or rewrite.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
using Selnevel.BRIDEMEX.MC.Commons.Utils;
using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmXmlData;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.DeviceSpecificExecutors;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.SsDb;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.SsDb.DbModel;
using Selnevel.BRIDEMEX.MC.PrinterDcm.DTO.UI;
using Selnevel.BRIDEMEX.MC.PrinterDcm.DTO.UI.Setting;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.SsDb
{    public class SubValueConverter
    {
        /// <summary>
        /// A null valueType throws NullReferenceException at Replace. An empty or all-space name
        /// gives the echo converter. A leading digit gets an underscore, so "8 bit window" is
        /// looked up as "_8bitwindow", matching class names such as _8bitwindowConverter. An
        /// unknown name is caught as KeyNotFoundException and also falls back to echo.
        /// </summary>
        public static IValueConverter GetConverter(string valueType)
        {
            var name = valueType.Replace(" ", "");
            if (string.IsNullOrEmpty(name)) return new echoConverter();
            if (char.IsDigit(name[0])) name = "_" + name;

            try
            {
                return s_converterFactory.Create(name);
            }
            catch (System.Collections.Generic.KeyNotFoundException)
            {
                return new echoConverter();
            }
        }

        private static readonly NamedInstanceFactory<IValueConverter> s_converterFactory
            = new NamedInstanceFactory<IValueConverter>("SubConverter");
    }

    public class ValueConverter
    {
        /// <summary>
        /// Same name rules as SubValueConverter, but it checks the factory's Names first instead of
        /// catching an exception for an unknown name.
        /// </summary>
        public static IValueConverter GetConverter(string valueType)
        {
            var name = valueType.Replace(" ", "");
            if (string.IsNullOrEmpty(name)) return new echoConverter();
            if (char.IsDigit(name[0])) name = "_" + name;

            if (s_converterFactory.Names.Contains(name))
                return s_converterFactory.Create(name);
            else return new echoConverter();
        }
        /// <summary>
        /// Swaps each adjacent pair of bytes and keeps a trailing odd byte in place. For example,
        /// {1,2,3,4,5} becomes {2,1,4,3,5}: i=0 adds 2,1; i=2 adds 4,3; i=4 has no partner and adds
        /// 5. The source array is not modified.
        /// </summary>
        public static byte[] SwapBytesForIpv6(byte[] src)
        {
            var l = new List<byte>();
            var srcLen = src.Length;

            for(int i = 0; i < srcLen; i+=2)
            {
                if (i + 1 < srcLen)
                {
                    l.Add(src[i + 1]);
                }
                l.Add(src[i]);
            }
            return l.ToArray();
        }
        private static readonly NamedInstanceFactory<IValueConverter> s_converterFactory
            = new NamedInstanceFactory<IValueConverter>("ValueConverter");
    }

    /// <summary>
    /// Default fallback: returns the input unchanged, including null.
    /// </summary>
    public class echoConverter : IValueConverter
    {
        public string Convert(string raw)
        {
            return raw;
        }
    }

    public class stringValueConverter : IValueConverter
    {
        public string Convert(string raw)
        {
            // Decodes only input that matches DcmElement.HexStrRegex. Anything else passes through
            // as is.
            return DcmElement.HexStrRegex.IsMatch(raw) ? DcmElement.HexStringToString(raw) : raw;
        }
    }

    public class binaryValueConverter : IValueConverter
    {
        public string Convert(string raw)
        {
            // Returns the same placeholder text for every input.
            return "[unknown binary type]";
        }
    }

}
namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.SsDb.SubConverters
{
    public class asciiSubConverter : multiSubConverter
    {
    }

    public class rcvpassSubConverter : IValueConverter
    {
        /// <summary>
        /// Masks the value: the output never depends on the input.
        /// </summary>
        public string Convert(string raw)
        {
            return "*****";
        }
    }

    public class timestringSubConverter : asciiSubConverter
    {
    }

    public class timeintegerSubConverter : IValueConverter
    {
        /// <summary>
        /// Reads an unsigned integer whose high 16 bits are the hour and low 16 bits the minute.
        /// For example, 917534 (0x000E001E) gives hour 14 and minute 30, shown as "14:30". Text
        /// that does not parse, or a time outside 00:00–23:59, is returned raw.
        /// </summary>
        public string Convert(string raw)
        {
            uint value;
            if (uint.TryParse(raw, out value))
            {
                uint hour = (value & 0xFFFF0000) >> 16;
                uint minute = (value & 0x0000FFFF);
                if (hour >= 0 && hour <= 23 && minute >= 0 && minute <= 59)
                {
                    return string.Format(string.Format("{0:00}:{1:00}", hour, minute));
                }
            }
            return raw;

        }
    }

    public class urlConverter : multiSubConverter
    {
    }

    public class _8bitwindowConverter : IValueConverter
    {
        public string Convert(string raw)
        {
            ushort value;
            if (ushort.TryParse(raw, out value))
            {
                // Base-2 text without leading zeros, so 5 becomes "101". Input outside the ushort
                // range fails TryParse and comes back raw.
                return System.Convert.ToString(value,2);
            }
            return raw;
        }
    }

    public class ipv4SubConverter : IValueConverter
    {
        public string Convert(string raw)
        {
            uint value;
            if (uint.TryParse(raw, out value))
            {
                // BitConverter.GetBytes uses the machine's byte order. On a little-endian machine
                // 16777343 (0x0100007F) yields bytes 7F 00 00 01, which shows as 127.0.0.1.
                return new System.Net.IPAddress(BitConverter.GetBytes(value)).ToString();
            }
            return raw;
        }
    }

    public class ipv6SubConverter : IValueConverter
    {
        public string Convert(string raw)
        {
            // After decoding hex, swaps byte pairs before building the address. IPAddress accepts
            // only 4 or 16 bytes and throws ArgumentException for other lengths. An empty decode
            // returns the raw text.
            var bytes = DcmElement.HexStringToByteArray(raw);
            if (bytes.Any())
            {
                return new System.Net.IPAddress(ValueConverter.SwapBytesForIpv6(bytes)).ToString();
            }
            return raw;
        }
    }

    public class multiSubConverter : IValueConverter
    {
        public string Convert(string raw)
        {
            return DcmElement.HexStrRegex.IsMatch(raw) ? DcmElement.HexStringToString(raw) : raw;
        }
    }

    public class bitSubConverter : IValueConverter
    {
        public string Convert(string raw)
        {
            ushort value;
            if (ushort.TryParse(raw, out value))
            {
                // Any nonzero value shows as "1".
                return value == 0 ? "0" : "1";
            }
            return raw;
        }
    }

    public class _1decimalSubConverter : MultipleDoubleByXConverter
    {
        override protected double Multiplier { get { return 0.1; } }
    }

    public class _10decimalSubConverter : MultipleDoubleByXConverter
    {
        override protected double Multiplier { get { return 0.01; } }
    }

    public class x100SubConverter : MultipleDoubleByXConverter
    {
        override protected double Multiplier { get { return 100.0; } }        
    }

    /// <summary>
    /// Subclasses supply only the factor. The input is parsed as a double, multiplied, and printed,
    /// with parsing and printing using the current culture. For example, x100SubConverter turns
    /// "1.5" into "150". Unparsable text is returned raw.
    /// </summary>
    public abstract class MultipleDoubleByXConverter : IValueConverter
    {
        protected abstract double Multiplier { get; }
        public string Convert(string raw)
        {
            double value;
            if (double.TryParse(raw,out value))
            {
                return (value * Multiplier).ToString();
            }
            return raw;
        }
    }
}

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.SsDb.StructConverters
{
    public class asciiConverter : multiConverter
    {
    }

    public class timestringConverter : asciiConverter
    {
    }

    public class signedshortConverter : IStructValueConverter
    {
        /// <summary>
        /// Reads the first two bytes in machine byte order. Fewer than two bytes throws.
        /// </summary>
        public string Convert(byte[] bytes)
        {
            return BitConverter.ToInt16(bytes, 0).ToString();
        }
    }

    public class unsignedlongConverter : IStructValueConverter
    {
        public string Convert(byte[] bytes)
        {
            return StructValueConverter.ConvertToNumber(bytes).ToString();
        }
    }

    public class unsignedshortConverter : IStructValueConverter
    {
        public string Convert(byte[] bytes)
        {
            return StructValueConverter.ConvertToNumber(bytes).ToString();
        }
    }

    public class echoConverter : IStructValueConverter
    {
        public string Convert(byte[] bytes)
        {

            // Uppercase hex with no separators, so {0x0A,0xFF} becomes "0AFF".
            return BitConverter.ToString(bytes).Replace("-", "").ToUpperInvariant();
        }
    }

    public class bitConverter : IStructValueConverter
    {
        public string Convert(byte[] bytes)
        {
            return StructValueConverter.ConvertToNumber(bytes) != 0 ? "1" : "0";
        }
    }

    public class ipv4_cConverter : IStructValueConverter
    {
        public string Convert(byte[] bytes)
        {
            // The bytes are used in the order given, with no swapping (unlike ipv6SubConverter).
            // The length must be 4 or 16 or IPAddress throws.
            return new System.Net.IPAddress(bytes).ToString();
        }
    }
    public class ipv6_cConverter : IStructValueConverter
    {
        public string Convert(byte[] bytes)
        {
            return new System.Net.IPAddress(bytes).ToString();
        }
    }
    public class mac_cConverter : IStructValueConverter
    {
        public string Convert(byte[] bytes)
        {
            // PhysicalAddress prints uppercase hex with no separators, for example "000000000000"
            // for six zero bytes. _21Hooker compares against this form.
            return new System.Net.NetworkInformation.PhysicalAddress(bytes).ToString();
        }
    }
    public class multiConverter : IStructValueConverter
    {
        /// <summary>
        /// Decodes the slice as UTF-8 and cuts the text at the first NUL character, so padding
        /// after a terminator is dropped. With no NUL the whole text is kept.
        /// </summary>
        public string Convert(byte[] bytes)
        {
            var src = Encoding.UTF8.GetString(bytes);
            var index = src.IndexOf('\0');
            if (index >= 0)
            {
                src = src.Remove(index);
            }
            return src;
        }
    }
    public class minutesstring : asciiConverter
    { }
    public class hourstringConverter : asciiConverter
    { }

    public class unsignedcharConverter : IStructValueConverter
    {
        public string Convert(byte[] bytes)
        {
            // Shows the first byte in decimal. An empty slice throws IndexOutOfRangeException.
            return bytes[0].ToString();
        }
    }
}

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.SsDb.SubConverters
{
    class StructConverter
    {

        /// <summary>
        /// Yields one model per layout row from GetStructDetail, in that order. Each model carries
        /// the converted value, an optional alias, a localized name and a unit. A raw string with
        /// no hex decodes to no bytes, and Skip/Take then gives empty slices instead of throwing.
        /// </summary>
        public IEnumerable<StructDetailUiModel> Convert(string raw, int structId, DbAccessor db, IDictionary<string, string> resources)
        {
            var details = db.GetStructDetail(structId);

            var bytes = DcmElement.HexStringToByteArray(raw);
            var result = new List<StructDetailUiModel>();

            foreach (var detail in details)
            {
                byte[] values;
                // For "bit" fields, ValueIndex is a bit offset counted from the least significant
                // bit of each byte, and ValueSize is ignored. For example, ValueIndex 10 reads bit
                // 2 of byte 1. An offset past the end throws IndexOutOfRangeException.
                if (detail.ValueType == "bit")
                {
                    var value = (byte)((bytes[detail.ValueIndex / 8] >> detail.ValueIndex % 8) & 0x01);
                    values = new byte[] { value };
                }
                else {
                    // For other types, ValueIndex is a byte offset and ValueSize a byte count. A
                    // slice that runs past the end is shortened, not an error.
                    values = bytes.Skip(detail.ValueIndex).Take(detail.ValueSize).ToArray();
                }

                var converter = StructValueConverter.GetConverter(detail.ValueType);
                var value_converted = converter.Convert(values);

                var aliases = db.GetAliases(detail.Id);


                // Alias keys are normalized with BinaryKeyToUpper. Each alias text is the resource
                // looked up by the alias value, or the alias key itself when no resource matches.
                // Two aliases that normalize to the same key make ToDictionary throw.
                var aliases_trans = aliases.ToDictionary((a) => SsdbProvider.BinaryKeyToUpper(a.Key), (a) => {
                    string l;
                    return resources.TryGetValue(a.Value, out l) ? l : a.Key;
                });

                string display_value = null;
                if (aliases_trans.Any())
                {
                    string d;
                    // Looks the alias up first by the converted value, then by the slice's bytes
                    // written as X'..' hex. This lets an alias table keyed by raw bytes still
                    // match.
                    if (aliases_trans.TryGetValue(SsdbProvider.BinaryKeyToUpper(value_converted), out d)
                        || aliases_trans.TryGetValue(ToHexString(values), out d) )
                    {
                        display_value = d;
                    }
                }

                string name = null;
                if (!string.IsNullOrEmpty(detail.ResourceIdNamePath))
                {
                    // Each path segment is replaced by its resource text when one exists. The
                    // segments are then joined with no separator.
                    var names = detail.ResourceIdNamePath.Split('/');
                    name = string.Join("", names.Select(
                        (n) =>
                        {
                            string l;
                            return resources.TryGetValue(n, out l) ? l : n;
                        }
                        ).ToArray());
                }

                string unit = null;
                var unit_key = db.GetStructRangeUnit(detail.Id);
                string unit_trans;
                // The unit is set only when a unit key exists and has a resource entry. An
                // untranslated key leaves Unit null rather than showing the key.
                if(!string.IsNullOrEmpty(unit_key) && resources.TryGetValue(unit_key,out unit_trans))
                {
                    unit = unit_trans;
                }

                result.Add(new StructDetailUiModel
                {
                    Index = detail.ValueIndex,
                    Name = name,
                    Unit = unit,
                    Value = value_converted,
                    Alias = display_value
                });
            }
            return result;
        }

        /// <summary>
        /// Builds the form tried as the second alias key: {0x01,0xAB} gives "X'01AB'".
        /// </summary>
        internal static string ToHexString(byte[] bytes)
        {
            return "X'" + BitConverter.ToString(bytes).Replace("-", "").ToUpperInvariant() + "'";
        }

        
    }
}

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.SsDb.StructDetailHookers
{
    public class passHooker : IStructDetailHooker
    {
        /// <summary>
        /// Identity hooker: both hooks return their input untouched.
        /// </summary>
        public string PreHook(string src)
        {
            return src;
        }

        public IEnumerable<StructDetailUiModel> PostHook(IEnumerable<StructDetailUiModel> src)
        {
            return src;
        }
    }

    public class nullHooker : IStructDetailHooker
    {
        /// <summary>
        /// Returns null from both hooks whatever the input.
        /// </summary>
        public string PreHook(string src)
        {
            return null;
        }

        public IEnumerable<StructDetailUiModel> PostHook(IEnumerable<StructDetailUiModel> src)
        {
            return null;
        }
    }

    /// <summary>
    /// PreHook returns null for an all-zero raw string. PostHook keeps only models that pass
    /// ModelFilter, lazily, so the filter runs when the result is enumerated.
    /// </summary>
    public abstract class NonZeroHookerBase : IStructDetailHooker
    {
        protected abstract Func<StructDetailUiModel, bool> ModelFilter { get; }
        public string PreHook(string src)
        {
            return StructDetailHooker.IsAllZeros(src) ? null : src;
        }
        public IEnumerable<StructDetailUiModel> PostHook(IEnumerable<StructDetailUiModel> src)
        {
            return src.Where((r) => ModelFilter(r));
        }
    }

    public class _6Hooker : nullHooker
    {
    }

    public class _7Hooker : IStructDetailHooker
    {
        public string PreHook(string src)
        {
            return src;
        }

        public IEnumerable<StructDetailUiModel> PostHook(IEnumerable<StructDetailUiModel> src)
        {
            // Drops models whose converted value is null or empty.
            return src.Where((r) => !string.IsNullOrEmpty(r.Value));
        }
    }

    public class _10Hooker : IStructDetailHooker
    {
        public string PreHook(string src)
        {
            return StructDetailHooker.IsAllZeros(src) ? null : src;
        }

        /// <summary>
        /// Masks the tenth model's value. Fewer than ten models makes ElementAt throw. The change
        /// persists only if src yields the same model objects on each enumeration, as the List from
        /// StructConverter does.
        /// </summary>
        public IEnumerable<StructDetailUiModel> PostHook(IEnumerable<StructDetailUiModel> src)
        {
            src.ElementAt(9).Value = "*****";
            return src;
        }
    }

    public class _12Hooker : nullHooker
    {
    }

    public class _17Hooker : IStructDetailHooker
    {
        public string PreHook(string src)
        {
            return src;
        }

        public IEnumerable<StructDetailUiModel> PostHook(IEnumerable<StructDetailUiModel> src)
        {
            // Clears the second model's name and unit and returns only that model. At least two
            // models are needed. The mutation relies on src returning the same instances, as with
            // a List.
            src.ElementAt(1).Name = null;
            src.ElementAt(1).Unit = null;

            return src.Skip(1).Take(1);
        }
    }

    public class _18Hooker : IStructDetailHooker
    {
        public string PreHook(string src)
        {
            // Also returns null when the 8 bytes after the first two characters are all zero hex
            // digits.
            return StructDetailHooker.IsAllZeros(src) || IsEmptyIpAddressFilter(src,8) ? null : src;
        }
        /// <summary>
        /// Skips the first two characters, then checks length*2 hex digits, which covers length
        /// bytes. A string shorter than 2 + length*2 makes Substring throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        internal static bool IsEmptyIpAddressFilter(string src, int length)
        {
            return src.Substring(2, length*2).All((c) => c=='0');
        }

        public IEnumerable<StructDetailUiModel> PostHook(IEnumerable<StructDetailUiModel> src)
        {
            // Lazy: values are blanked in place as the result is enumerated.
            return src.Select((r) => Replace(r));
        }

        private static StructDetailUiModel Replace(StructDetailUiModel src)
        {
            // Empties an all-zero IPv4 address and the value "255".
            if (src.Value == "0.0.0.0" || src.Value == "255")
            {
                src.Value = string.Empty;
            }
            return src;
        }
    }

    public class _19Hooker : NonZeroHookerBase
    {
        override protected Func<StructDetailUiModel, bool> ModelFilter
        {
            get
            {
                // Always keeps the model at byte offset 0, and keeps any other model only when its
                // value is not "0".
                return (m) => m.Index == 0 || m.Value != "0";
            }
        }
    }

    public class _20Hooker : IStructDetailHooker
    {
        /// <summary>
        /// IPAddress.IPv6Any prints as "::", the form the IPv6 converters produce for sixteen zero
        /// bytes.
        /// </summary>
        private static string IpV6Any = System.Net.IPAddress.IPv6Any.ToString();

        public string PreHook(string src)
        {
            // Checks 32 bytes (64 hex digits) after the first two characters, which needs a raw
            // string of at least 66 characters.
            return StructDetailHooker.IsAllZeros(src) || _18Hooker.IsEmptyIpAddressFilter(src,32) ? null : src;
        }

        public IEnumerable<StructDetailUiModel> PostHook(IEnumerable<StructDetailUiModel> src)
        {
            return src.Select((r) => Replace(r));
        }

        private static StructDetailUiModel Replace(StructDetailUiModel src)
        {
            if (src.Value == IpV6Any || src.Value == "255")
            {
                src.Value = string.Empty;
            }
            return src;
        }
    }

    public class _21Hooker : NonZeroHookerBase
    {
        private const string NullMac = "000000000000";
        override protected Func<StructDetailUiModel, bool> ModelFilter
        {
            get
            {
                // Drops models whose MAC text is all zeros, in the uppercase no-separator form
                // that PhysicalAddress prints.
                return (m) => m.Value != NullMac;
            }
        }
    }

    public class _32Hooker : _17Hooker
    {
    }

    public class _38Hooker : NonZeroHookerBase
    {
        override protected Func<StructDetailUiModel, bool> ModelFilter
        {
            get
            {
                // Drops models whose converted value is null or empty.
                return (m) => !string.IsNullOrEmpty(m.Value);
            }
        }
    }

    public class _39Hooker : _10Hooker
    {
    }

    public class _51Hooker : _17Hooker
    {
    }

    public class _52Hooker : _17Hooker
    {
    }

    public class _56Hooker : IStructDetailHooker
    {
        public string PreHook(string src)
        {
            return src;
        }

        public IEnumerable<StructDetailUiModel> PostHook(IEnumerable<StructDetailUiModel> src)
        {
            // Rewrites the third model's name and value as a time zone. It then drops the first
            // two models and any model left with an empty value. At least three models are needed,
            // and the rewrite relies on src returning the same instances.
            var nameValPair = ConvertTZ(src.ElementAt(2).Name, src.ElementAt(2).Value);
            src.ElementAt(2).Name = nameValPair.Key;
            src.ElementAt(2).Value = nameValPair.Value;

            src = src.Skip(2).Where((r) => !string.IsNullOrEmpty(r.Value));
            return src;
        }

        /// <summary>
        /// Matches "TIMEZONE=GMT::" followed by a signed minute offset and two six-digit groups.
        /// Only the offset is used.
        /// </summary>
        private static System.Text.RegularExpressions.Regex RegExTZ = new System.Text.RegularExpressions.Regex(@"^TIMEZONE=GMT::((?:\+|\-)?\d+):(\d{6}):(\d{6})$", System.Text.RegularExpressions.RegexOptions.Compiled);

        /// <summary>
        /// For example, "TIMEZONE=GMT::+540:000000:000000" gives offset 540, so the value becomes
        /// "UTC+09:00". The key is cut at its first ':'. A value that does not match is returned
        /// with its key unchanged. A null src throws.
        /// </summary>
        public static KeyValuePair<string,string> ConvertTZ(string key ,string src)
        {
            var match = RegExTZ.Match(src);
            if (!match.Success)
            {
                return new System.Collections.Generic.KeyValuePair<string, string>(key ,src);
            }

            int offset = int.Parse(match.Groups[1].Value);
            return new System.Collections.Generic.KeyValuePair<string, string>(key.Split(':')[0], ToTZ(offset));
        }
        /// <summary>
        /// The offset is in minutes. For example, -90 gives 1 hour 30 minutes, shown as
        /// "UTC-01:30". Zero gives "UTC".
        /// </summary>
        public static string ToTZ(int offset)
        {
           int absOffset = Math.Abs(offset);
           int hours = absOffset / 60;
           int minutes = absOffset % 60;

            if (offset == 0)
            {
                return "UTC";
            }
            else if (offset > 0)
            {
                return string.Format("UTC+{0:00}:{1:00}", hours, minutes);
            }
            else
            {
                return string.Format("UTC-{0:00}:{1:00}", hours, minutes);
            }
        }

    }







}

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.SsDb.DbModel
{
    public class ValueWithKeyPath{

        public string               ValueType               {get; set;}
        public string               SubValueType            {get; set;}
        public int                  StructID                {get; set;}
        public string               DcmCommandID            {get; set;}
        public string               ResourceIdNamePath      {get; set;}
        public int                  DcmLevel                {get; set;}
        public string               DcmLevelDetail          {get; set;}
        public string               DefaultInitValue        {get; set;}
        public string               ConfigmanKeyPath        {get; set;}
        
        /// <summary>
        /// Splits the path on '/' and replaces each segment with its dictionary entry when one
        /// exists, storing the result in PathNames. It returns this so the call can be chained. A
        /// null ResourceIdNamePath throws.
        /// </summary>
        internal ValueWithKeyPath LocalizeResourceIdNamePath(IDictionary<string, string> dict)
        {
            PathNames = ResourceIdNamePath.Split('/').Aggregate(new List<string>(), (l, n) =>
              {
                  string name;
                  l.Add( dict.TryGetValue(n,out name) ? name : n);
                  return l;
              }
            ).ToArray();
            return this;
        }

        /// <summary>
        /// Starts as an empty array, so it is never null before localization.
        /// </summary>
        public string[] PathNames                                { get;set;} = new string[] {};
    }

    /// <summary>
    /// A field layout row read by StructConverter.Convert.
    /// </summary>
    public class StructDetail
    {
        public int Id                   { get; set; }
        public int StructId             { get; set; }
        public int ValueSize            { get; set; }
        public string ValueType         { get; set; }
        /// <summary>
        /// A bit offset when ValueType is "bit", otherwise a byte offset into the decoded struct.
        /// </summary>
        public int ValueIndex           { get; set; }
        public string ResourceIdNamePath{ get; set; }
    }

    /// <summary>
    /// Holds one display message for a resource name in a given language.
    /// </summary>
    public class ResourceIdMng
    {
        public int      id              { get; set; }
        public string   ResourceIdName  { get; set; }       
        public string   Lang            { get; set; }
        public string   DispMessage     { get; set; }
    }

}
