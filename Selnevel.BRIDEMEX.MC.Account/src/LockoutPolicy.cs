using System;
using Newtonsoft.Json;
using Selnevel.BRIDEMEX.MC.LocalConfig;

namespace Selnevel.BRIDEMEX.MC.Account
{
    /// <summary>
    /// Account lockout policy, kept in the local config ("base", "lockoutpolicy").
    /// </summary>
    public class LockoutPolicy
    {
        private const string Owner = "base";
        private const string Key = "lockoutpolicy";

        /// <summary>
        /// Consecutive wrong passwords that lock the account; 0 turns lockout off.
        /// </summary>
        [JsonProperty(PropertyName = "threshold")]
        public uint Threshold { get; set; }

        /// <summary>
        /// Lock duration in minutes.
        /// </summary>
        [JsonProperty(PropertyName = "duration")]
        public int Duration { get; set; } = 30;

        public static LockoutPolicy Load()
        {
            using (var provider = new LocalConfigProvider())
            {
                return provider.GetConfigJ<LockoutPolicy>(Owner, Key) ?? new LockoutPolicy();
            }
        }

        public void Save()
        {
            if (Threshold != 0 && Duration <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(Duration), "duration must be positive.");
            }
            using (var provider = new LocalConfigProvider())
            {
                provider.SetConfigJ(Owner, Key, this);
            }
        }
    }
}
