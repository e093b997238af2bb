/*
 * Stores a security policy in fixed slots: boolean flags packed into two longs, ten numbers, ten
 * strings and a version. ToDictionaries and FromDictionaries map those slots to and from named
 * dictionaries, using a name's position in SecurityPolicyMappings as its slot index. Both sides
 * therefore need the same mapping for values to land in the same slots. IsEqual and CopyFrom cover
 * exactly the base fields. MasterSetting holds per-master options and notification settings.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.SecurityPolicy
{
    /// <summary>
    /// Slot names by position: Bools[i] names flag i, Nums[i] names Num i and Strs[i] names Str i.
    /// The defaults are empty arrays, so an unset list maps nothing.
    /// </summary>
    public sealed class SecurityPolicyMappings
    {
        [JsonProperty(PropertyName = "bs")]
        public string[] Bools { get; set; } = Array.Empty<string>();

        [JsonProperty(PropertyName = "ns")]
        public string[] Nums { get; set; } = Array.Empty<string>();

        [JsonProperty(PropertyName = "ss")]
        public string[] Strs { get; set; } = Array.Empty<string>();
    }

    /// <summary>
    /// Named values read from or written into the slots. The defaults are empty dictionaries, so
    /// lookups never start on null.
    /// </summary>
    public sealed class SecurityPolicyDictionaries
    {
        [JsonProperty(PropertyName = "bs")]
        public IDictionary<string, bool> Bools { get; set; } = new Dictionary<string, bool>();

        [JsonProperty(PropertyName = "ns")]
        public IDictionary<string, long> Nums { get; set; } = new Dictionary<string, long>();

        [JsonProperty(PropertyName = "ss")]
        public IDictionary<string, string> Strs { get; set; } = new Dictionary<string, string>();
    }

    public class SecurityPolicyBase
    {
        public const string HookerName = "SecurityPolicyMonitor";

        /// <summary>
        /// StringLength is enforced only when the object goes through DataAnnotations validation,
        /// and assignment neither truncates nor rejects longer values.
        /// </summary>
        [JsonProperty(PropertyName = "v")]
        [StringLength(10)]
        public string Version { get; set; }

        /// <summary>
        /// Flags 0 to 47 use the low 48 bits of Bools0, and higher indexes use Bools1.
        /// </summary>
        [JsonProperty(PropertyName = "b0")]
        public long Bools0 { get; set; }

        [JsonProperty(PropertyName = "b1")]
        public long Bools1 { get; set; }

        [JsonProperty(PropertyName = "n0")]
        public long Num0 { get; set; }

        [JsonProperty(PropertyName = "n1")]
        public long Num1 { get; set; }

        [JsonProperty(PropertyName = "n2")]
        public long Num2 { get; set; }

        [JsonProperty(PropertyName = "n3")]
        public long Num3 { get; set; }

        [JsonProperty(PropertyName = "n4")]
        public long Num4 { get; set; }

        [JsonProperty(PropertyName = "n5")]
        public long Num5 { get; set; }

        [JsonProperty(PropertyName = "n6")]
        public long Num6 { get; set; }

        [JsonProperty(PropertyName = "n7")]
        public long Num7 { get; set; }

        [JsonProperty(PropertyName = "n8")]
        public long Num8 { get; set; }

        [JsonProperty(PropertyName = "n9")]
        public long Num9 { get; set; }

        [JsonProperty(PropertyName = "s0")]
        [StringLength(200)]
        public string Str0 { get; set; } = string.Empty;

        [JsonProperty(PropertyName = "s1")]
        [StringLength(200)]
        public string Str1 { get; set; } = string.Empty;

        [JsonProperty(PropertyName = "s2")]
        [StringLength(200)]
        public string Str2 { get; set; } = string.Empty;

        [JsonProperty(PropertyName = "s3")]
        [StringLength(200)]
        public string Str3 { get; set; } = string.Empty;

        [JsonProperty(PropertyName = "s4")]
        [StringLength(200)]
        public string Str4 { get; set; } = string.Empty;

        [JsonProperty(PropertyName = "s5")]
        [StringLength(200)]
        public string Str5 { get; set; } = string.Empty;

        [JsonProperty(PropertyName = "s6")]
        [StringLength(200)]
        public string Str6 { get; set; } = string.Empty;

        [JsonProperty(PropertyName = "s7")]
        [StringLength(200)]
        public string Str7 { get; set; } = string.Empty;

        [JsonProperty(PropertyName = "s8")]
        [StringLength(200)]
        public string Str8 { get; set; } = string.Empty;

        [JsonProperty(PropertyName = "s9")]
        [StringLength(200)]
        public string Str9 { get; set; } = string.Empty;

        /// <summary>
        /// The number of flag bits used per long: index / 48 picks the long and index % 48 picks
        /// the bit.
        /// </summary>
        private const int EffectiveBits = 48; // 48bit

        public void SetBool(int index, bool value)
        {
            if (index < 0 || 96 /* 0 | 48 bits | 48bits */ < index)
            {
                throw new ArgumentOutOfRangeException(string.Format("index must be 0-126 but {0} specified.", index));
            }

            // Example: index 50 gives 50 % 48 = 2, so the flag is binary 100, and 50 / 48 = 1, so
            // Bools1 changes.
            var flag = (long)1 << (index % EffectiveBits);
            if (index / EffectiveBits == 0)
            {
                // Setting ORs the bit in and clearing ANDs with its complement, so every other
                // flag keeps its value.
                Bools0 = value ? Bools0 | flag : Bools0 & ~flag;
            }
            else
            {
                Bools1 = value ? Bools1 | flag : Bools1 & ~flag;
            }
        }

        public bool GetBool(int index)
        {
            // Accepts the same indexes as SetBool and splits them the same way, so reading an
            // index returns the bit last written at it.
            if (index < 0 || 96 < index)
            {
                throw new ArgumentOutOfRangeException(string.Format("index must be 0-126 but {0} specified.", index));
            }

            var flag = (long)1 << (index % EffectiveBits);
            return index / EffectiveBits == 0 ? (Bools0 & flag) != 0 : (Bools1 & flag) != 0;
        }

        /// <summary>
        /// Builds a property name such as Num3 or Str7 and finds it by reflection on the runtime
        /// type. An index outside 0 to 9 throws ArgumentOutOfRangeException before the lookup.
        /// </summary>
        private PropertyInfo GetProperty(string prefix, int index)
        {
            if (index < 0 || 9 < index)
            {
                throw new ArgumentOutOfRangeException(string.Format("index must be 0-9 but {0} specified.", index));
            }

            var name = string.Format("{0}{1}", prefix, index);
            return this.GetType().GetProperty(name);
        }

        /// <summary>
        /// Writes through reflection into the matching Num property, and GetProperty performs the
        /// index check.
        /// </summary>
        public void SetNum(int index, long value)
        {
            GetProperty("Num", index).SetValue(this, value);
        }

        public long GetNum(int index)
        {
            // GetValue returns the value boxed, and as long? unboxes it. A null result raises
            // InvalidOperationException naming the slot.
            var num = GetProperty("Num", index).GetValue(this) as long?;
            if (num == null)
            {
                throw new InvalidOperationException(string.Format("access to Num{0} failed.", index));
            }
            return num.Value;
        }

        /// <summary>
        /// A null value is stored as is, replacing the empty-string default.
        /// </summary>
        public void SetStr(int index, string value)
        {
            GetProperty("Str", index).SetValue(this, value);
        }

        /// <summary>
        /// An unset slot returns its empty-string default, not null.
        /// </summary>
        public string GetStr(int index)
        {
            return GetProperty("Str", index).GetValue(this) as string;
        }

        /// <summary>
        /// Walks each mapping array and reads slot i for name i. Example: Nums ["A", "B"] yields A
        /// = Num0 and B = Num1. A name repeated within one array makes Dictionary.Add throw
        /// ArgumentException, and more than ten Nums or Strs names make GetProperty throw.
        /// </summary>
        public SecurityPolicyDictionaries ToDictionaries(SecurityPolicyMappings maps)
        {
            var dicts = new SecurityPolicyDictionaries();
            for (int i = 0, n = maps.Bools.Length; i < n; i++)
            {
                dicts.Bools.Add(maps.Bools[i], GetBool(i));
            }
            for (int i = 0, n = maps.Nums.Length; i < n; i++)
            {
                dicts.Nums.Add(maps.Nums[i], GetNum(i));
            }
            for (int i = 0, n = maps.Strs.Length; i < n; i++)
            {
                dicts.Strs.Add(maps.Strs[i], GetStr(i));
            }
            return dicts;
        }

        /// <summary>
        /// Writes only the slots whose mapped name is present in the dictionaries. Absent names
        /// keep their current values, so a partial update leaves the other slots unchanged.
        /// </summary>
        public void FromDictionaries(SecurityPolicyDictionaries dicts, SecurityPolicyMappings maps)
        {
            for (int i = 0, n = maps.Bools.Length; i < n; i++)
            {
                if (dicts.Bools.ContainsKey(maps.Bools[i]))
                {
                    SetBool(i, dicts.Bools[maps.Bools[i]]);
                }
            }
            for (int i = 0, n = maps.Nums.Length; i < n; i++)
            {
                if (dicts.Nums.ContainsKey(maps.Nums[i]))
                {
                    SetNum(i, dicts.Nums[maps.Nums[i]]);
                }
            }
            for (int i = 0, n = maps.Strs.Length; i < n; i++)
            {
                if(dicts.Strs.ContainsKey(maps.Strs[i]))
                {
                    SetStr(i, dicts.Strs[maps.Strs[i]]);
                }
            }

            // Version is rebuilt only when both parts are present, joined with a dot, so major 1
            // and minor 2 give 1.2. Otherwise the existing Version stays.
            if (dicts.Strs.ContainsKey("SecurityPolicySettings.Policy.MajorVersion") &&
                dicts.Strs.ContainsKey("SecurityPolicySettings.Policy.MinorVersion"))
            {
                Version = dicts.Strs["SecurityPolicySettings.Policy.MajorVersion"] + "." + dicts.Strs["SecurityPolicySettings.Policy.MinorVersion"];
            }
        }

        /// <summary>
        /// Compares Version, both flag words, all ten numbers and all ten strings, using ordinal
        /// string equality. Properties added by subclasses, such as ChangedCount, are not compared.
        /// A null argument throws NullReferenceException.
        /// </summary>
        public bool IsEqual(SecurityPolicyBase x)
        {
            return
                this.Version == x.Version &&
                this.Bools0 == x.Bools0 &&
                this.Bools1 == x.Bools1 &&
                this.Num0 == x.Num0 &&
                this.Num1 == x.Num1 &&
                this.Num2 == x.Num2 &&
                this.Num3 == x.Num3 &&
                this.Num4 == x.Num4 &&
                this.Num5 == x.Num5 &&
                this.Num6 == x.Num6 &&
                this.Num7 == x.Num7 &&
                this.Num8 == x.Num8 &&
                this.Num9 == x.Num9 &&
                this.Str0 == x.Str0 &&
                this.Str1 == x.Str1 &&
                this.Str2 == x.Str2 &&
                this.Str3 == x.Str3 &&
                this.Str4 == x.Str4 &&
                this.Str5 == x.Str5 &&
                this.Str6 == x.Str6 &&
                this.Str7 == x.Str7 &&
                this.Str8 == x.Str8 &&
                this.Str9 == x.Str9; ;
        }

        /// <summary>
        /// Overwrites every base field from x. Subclass properties on either side are left
        /// untouched.
        /// </summary>
        public void CopyFrom(SecurityPolicyBase x)
        {
            this.Version = x.Version;
            this.Bools0 = x.Bools0;
            this.Bools1 = x.Bools1;
            this.Num0 = x.Num0;
            this.Num1 = x.Num1;
            this.Num2 = x.Num2;
            this.Num3 = x.Num3;
            this.Num4 = x.Num4;
            this.Num5 = x.Num5;
            this.Num6 = x.Num6;
            this.Num7 = x.Num7;
            this.Num8 = x.Num8;
            this.Num9 = x.Num9;
            this.Str0 = x.Str0;
            this.Str1 = x.Str1;
            this.Str2 = x.Str2;
            this.Str3 = x.Str3;
            this.Str4 = x.Str4;
            this.Str5 = x.Str5;
            this.Str6 = x.Str6;
            this.Str7 = x.Str7;
            this.Str8 = x.Str8;
            this.Str9 = x.Str9;
        }

        /// <summary>
        /// Performs the same copy in the other direction, writing this object's base fields into x.
        /// </summary>
        public void CopyTo(SecurityPolicyBase x)
        {
            x.CopyFrom(this);
        }
    }

    /// <summary>
    /// Settings attached to a master policy. Options has no initializer, so it may be null after
    /// deserialization.
    /// </summary>
    public sealed class MasterSetting
    {
        [JsonProperty(PropertyName = "id")]
        public string MasterId { get; set; } = string.Empty;

        [JsonProperty(PropertyName = "needRevise")]
        public bool NeedRevise { get; set; }

        [JsonProperty(PropertyName = "enableMailNotification")]
        public bool EnableMailNotification { get; set; }

        [JsonProperty(PropertyName = "notificationSettings")]
        public string NotificationSettings { get; set; }

        [JsonProperty(PropertyName = "options")]
        public IDictionary<string, bool> Options { get; set; }

        /// <summary>
        /// Stored under _password, with an empty-string default.
        /// </summary>
        [JsonProperty(PropertyName = "_password")]
        public string _Password { get; set; } = string.Empty;
    }
}
