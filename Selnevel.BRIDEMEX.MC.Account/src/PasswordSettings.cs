using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Selnevel.BRIDEMEX.MC.LocalConfig;

namespace Selnevel.BRIDEMEX.MC.Account
{
    /// <summary>
    /// Password rules, kept in the local config ("base", "passwordsettings").
    /// </summary>
    public class PasswordSettings
    {
        private const string Owner = "base";
        private const string Key = "passwordsettings";

        /// <summary>
        /// Characters a password must contain.
        /// </summary>
        [Flags]
        public enum Characters
        {
            Numbers = 1,
            Alpabets = 2,
            LowerCase = 4,
            UpperCase = 8,
            Symbols = 16,
            /// <summary>at least 3 of numbers, lower case, upper case and symbols</summary>
            MoreThan3 = 32,
            /// <summary>must not contain the username</summary>
            NotContain = 64
        }

        [JsonProperty(PropertyName = "minLength")]
        public int MinLength { get; set; } = 8;

        /// <summary>0: no upper limit</summary>
        [JsonProperty(PropertyName = "maxLength")]
        public int MaxLength { get; set; }

        [JsonProperty(PropertyName = "restrictions")]
        public Characters Restrictions { get; set; }

        public static PasswordSettings Load()
        {
            using (var provider = new LocalConfigProvider())
            {
                return provider.GetConfigJ<PasswordSettings>(Owner, Key) ?? new PasswordSettings();
            }
        }

        public void Save()
        {
            if (MinLength < 1 || MaxLength != 0 && MaxLength < MinLength)
            {
                throw new ArgumentOutOfRangeException(nameof(MaxLength), "invalid password length.");
            }
            using (var provider = new LocalConfigProvider())
            {
                provider.SetConfigJ(Owner, Key, this);
            }
        }

        /// <summary>
        /// Regular expression of a valid password (without the username rule).
        /// </summary>
        public string RegEx()
        {
            const string number = "(?=.*[0-9])", lower = "(?=.*[a-z])", upper = "(?=.*[A-Z])", symbol = "(?=.*[^0-9A-Za-z])";
            var head = "";
            if ((Restrictions & Characters.MoreThan3) != 0)
            {
                var kinds = new[] { number, lower, upper, symbol };
                head = "(?:" + string.Join("|", Enumerable.Range(0, 4).Select(skip => string.Concat(kinds.Where((k, i) => i != skip)))) + ")";
            }
            else
            {
                if ((Restrictions & Characters.Numbers) != 0) head += number;
                if ((Restrictions & Characters.Alpabets) != 0) head += "(?=.*[A-Za-z])";
                if ((Restrictions & Characters.LowerCase) != 0) head += lower;
                if ((Restrictions & Characters.UpperCase) != 0) head += upper;
                if ((Restrictions & Characters.Symbols) != 0) head += symbol;
            }
            return "^" + head + ".{" + MinLength + "," + (MaxLength == 0 ? "" : MaxLength.ToString()) + "}$";
        }

        /// <summary>
        /// Test the password against the rules.
        /// </summary>
        public bool Verify(string username, string password)
        {
            if (password == null || !Regex.IsMatch(password, RegEx(), RegexOptions.Singleline))
            {
                return false;
            }
            return (Restrictions & Characters.NotContain) == 0 || string.IsNullOrEmpty(username) ||
                password.IndexOf(username, StringComparison.OrdinalIgnoreCase) < 0;
        }
    }
}
