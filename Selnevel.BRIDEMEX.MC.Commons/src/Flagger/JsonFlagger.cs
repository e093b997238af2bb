/*
 * Answers feature-flag queries from a JSON file that is deserialized once in the constructor into
 * Flags. A name-only query checks the name list. String and integer queries find the first flag
 * with that name and test the argument against its values using the flag's operator. A file that
 * cannot be read or parsed leaves m_flags null, so every base query answers false.
 * JsonDisableFlagger inverts every answer, and JsonEnableFlagger keeps the base behaviour.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Commons.Flagger
{
    /// <summary>
    /// JSON-file based flagger
    /// </summary>
    public class JsonFlagger : IFlagger
    {
        /// <summary>
        /// Resolved against the application's base directory, not the current working directory.
        /// </summary>
        private const string DefaultFlagPath = @"App_Data\flags.json";
        private readonly Flags m_flags;

        public JsonFlagger()
        {
            try
            {
                var json = File.ReadAllText(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, DefaultFlagPath));
                m_flags  = JsonConvert.DeserializeObject<Flags>(json);
            }
            catch
            {
                m_flags = null;
            }
        }

        public JsonFlagger(string path)
        {
            try
            {
                m_flags = JsonConvert.DeserializeObject<Flags>(File.ReadAllText(path));
            }
            catch
            {
                m_flags = null;
            }
        }

        /// <summary>
        /// Check if the given feature is enabled
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public virtual bool IsEnabled(string name)
        {
            // For name-only flags, being listed is enough to count as enabled; there is no value
            // to test.
            return m_flags != null && m_flags.NameFlags.Any(f => f.Name == name);
        }

        /// <summary>
        /// Check if the given feature with the given argument is enabled
        /// </summary>
        /// <param name="name"></param>
        /// <param name="arg"></param>
        /// <returns></returns>
        public virtual bool IsEnabled(string name, string arg)
        {
            // If several string flags share a name, only the first one is used.
            var nameflag = m_flags?.StringFlags.FirstOrDefault(f => f.Name == name);
            if (nameflag == null) return false;

            switch (nameflag.Operator)
            {
                case Operator.equal:
                    // With an empty value list, Any gives false for equal, contains, startsWith
                    // and endsWith.
                    return nameflag.Values.Any(v => v == arg);
                case Operator.notEqual:
                    // notEqual holds only when arg differs from every value, so an empty list
                    // gives true.
                    return nameflag.Values.All(v => v != arg);
                case Operator.contains:
                    return nameflag.Values.Any(v => arg.Contains(v));
                case Operator.endsWith:
                    return nameflag.Values.Any(v => arg.EndsWith(v));
                case Operator.startsWith:
                    return nameflag.Values.Any(v => arg.StartsWith(v));
                default:
                    return false;
            }
        }

        /// <summary>
        /// Check if the given feature with the given argument is enabled
        /// </summary>
        /// <param name="name"></param>
        /// <param name="arg"></param>
        /// <returns></returns>
        public virtual bool IsEnabled(string name, int arg)
        {
            // Same lookup as the string overload, but over the numeric flags.
            var nameflag = m_flags?.NumberFlags.FirstOrDefault(f => f.Name == name);
            if (nameflag == null) return false;

            switch (nameflag.Operator)
            {
                case Operator.equal:
                    return nameflag.Values.Any(v => v == arg);
                case Operator.notEqual:
                    return nameflag.Values.All(v => v != arg);
                case Operator.greaterThan:
                    return nameflag.Values.Any(v => arg > v);
                case Operator.greaterThanOrEqual:
                    return nameflag.Values.Any(v => arg >= v);
                case Operator.lessThan:
                    return nameflag.Values.Any(v => arg < v);
                case Operator.lessThanOrEqual:
                    return nameflag.Values.Any(v => arg <= v);
                case Operator.between:
                    // Values are read as inclusive [low, high] pairs. For values [1,5,10,20] and
                    // arg 12, the pair (10,20) matches and the method returns true. An empty or
                    // odd-length list is always false.
                    if (nameflag.Values.Length == 0 || nameflag.Values.Length % 2 == 1) return false;
                    for (int i = 0, n = nameflag.Values.Length / 2; i < n; i++)
                    {
                        if (nameflag.Values[i * 2] <= arg && arg <= nameflag.Values[i * 2 + 1]) return true;
                    }
                    return false;
                default:
                    return false;
            }
        }
    }

    /// <summary>
    /// JSON-file based disable flagger
    /// </summary>
    public class JsonDisableFlagger : JsonFlagger
    {
        /// <summary>
        /// Loads the default flags file through the base default constructor.
        /// </summary>
        public JsonDisableFlagger()
        {
        }

        public JsonDisableFlagger(string path) : base(path)
        {
        }

        /// <summary>
        /// These methods override the base methods, so the inversion applies whether called
        /// through a JsonDisableFlagger, JsonFlagger or IFlagger reference.
        /// </summary>
        public override bool IsEnabled(string name)
        {
            // Because the answer is inverted, a missing or unreadable flags file makes every
            // feature enabled here.
            return !base.IsEnabled(name);
        }

        public override bool IsEnabled(string name, string arg)
        {
            return !base.IsEnabled(name, arg);
        }

        public override bool IsEnabled(string name, int arg)
        {
            return !base.IsEnabled(name, arg);
        }
    }

    /// <summary>
    /// JSON-file based enable flagger
    /// </summary>
    public class JsonEnableFlagger : JsonFlagger
    {
        /// <summary>
        /// Adds no behaviour of its own; queries answer exactly as JsonFlagger does.
        /// </summary>
        public JsonEnableFlagger()
        {
        }

        public JsonEnableFlagger(string path) : base(path)
        {
        }
    }
}
