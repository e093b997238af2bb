/*
 * Builds TableSettings objects by name through a NamedInstanceFactory, and merges or stores users'
 * column preferences as JSON. With no extra arguments the factory builds the instance from the
 * name and language. Otherwise the named type's public constructors are tried in Fittness order,
 * and the first one that can take the language plus the extras, converted from strings, is
 * invoked. LoadTablePreference reorders a column list in place from saved JSON and keeps only
 * columns the list already defines. SaveTablePreference serializes the list and returns whatever
 * the caller-supplied saver reports.
 */
using System.Net.Http;
using NLog;
using System;
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
using Newtonsoft.Json;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;

namespace Selnevel.BRIDEMEX.MC.Manager.TableUtils
{
    public static class TableSettingsFactory
    {
        static readonly Logger s_logger = LogManager.GetCurrentClassLogger();

        private const string TableSettingsClassPostfix = "TableSettings";
        static readonly NamedInstanceFactory<TableSettings> s_tableFactory = new NamedInstanceFactory<TableSettings>("TableSettings");

        /// <summary>
        /// Ranks constructors by parameter count, then at the first differing parameter ranks a
        /// subclass above its base and any type above string; e.g. (string, Guid) ranks above
        /// (string, string). Sorted descending, so those come first.
        /// </summary>
        static readonly IComparer<ConstructorInfo> Fittness = Comparer<ConstructorInfo>.Create((ci1, ci2) => {
            if (ci1 == ci2) { return 0; }

            var ps1 = ci1.GetParameters();
            var ps2 = ci2.GetParameters();
            if (ps1.Length != ps2.Length) { return ps1.Length - ps2.Length; }

            for (int i = 0; i < ps1.Length; i++)
            {
                var t1 = ps1[i].ParameterType;
                var t2 = ps2[i].ParameterType;
                if (t1 == t2) { continue; }

                if (t1.IsSubclassOf(t2)) { return 1; }
                if (t2.IsSubclassOf(t1)) { return -1; }

                if (t1 == typeof(string)) { return -1; }
                if (t2 == typeof(string)) { return 1; }
            }

            return 0;
        });


        public static TableSettings CreateTableSettings(
            string name 
            , string langualge
            , string username
            , params string[] extras)
        {
            // A null or blank name returns null without touching the factory.
            if (string.IsNullOrWhiteSpace(name)) { return null; }

            try
            {
                s_logger.Debug("Try create {0}TableSettings with language {1} and args {2}", name, langualge, extras);
                var ret = CreateWithFittestConstructor(name, langualge, extras);
                // The username is set after construction and is never passed to a constructor.
                if (ret != null) { ret.Username = username; }
                return ret;
            }
            catch (KeyNotFoundException)
            {
                // Only a KeyNotFoundException becomes null; others, such as the ArgumentException
                // from CreateWithFittestConstructor, still propagate.
                return null;
            }
        }

        public static TableSettings<TMODEL> CreateTableSettings<TMODEL>(
            string name 
            , string language
            , string username
            , params string[] extras)
            where TMODEL : class
        {
            // Null when creation gives null or an object that is not this generic type.
            return CreateTableSettings(name, language, username, extras) as TableSettings<TMODEL>;
        }

        public static TableSettings<TMODEL, TENTITY> CreateTableSettings<TMODEL, TENTITY>(
            string name 
            , string language
            , string username
            , params string[] extras)
            where TMODEL : class
            where TENTITY : class
        {
            return CreateTableSettings(name, language, username, extras) as TableSettings<TMODEL, TENTITY>;
        }

        public static bool LoadTablePreference(List<ColumnSettings> settings, Func<string> Loader)
        {
            List<ColumnSettings> customs;

            try
            {
                // A null loader or a null result is treated as empty text before deserializing.
                var json = Loader == null ? null : Loader();
                if (json == null) { json = ""; }
                customs = JsonConvert.DeserializeObject<List<ColumnSettings>>(json);
            }
            catch (JsonException)
            {
                return false;
            }

            // Without parsed customs the settings list is left untouched.
            if (customs == null) { return false; }

            // Keeps only saved columns that still match a defined one: by Id when the saved Id is
            // set, otherwise by Key.
            var iAllowedCustoms = customs
                .Where(c => settings.FindIndex(s => c.Id == null ? s.Key == c.Key : s.Id == c.Id) >= 0)
                .ToList();

            iAllowedCustoms.ForEach(c =>
            {
                // Prefers an exact match (same Id, or same Key with a null Id) and falls back to
                // any column with that Key; the filter above guarantees one of them exists.
                var iColumnSettingsFields = settings.FirstOrDefault(s => c.Id == null ? (s.Key == c.Key && s.Id == null) : (s.Id == c.Id));
                if (iColumnSettingsFields == null)
                {
                    iColumnSettingsFields = settings.FirstOrDefault(s => s.Key == c.Key);
                }
                // Title, Key, Id, QuerySettings and Clickable come from the definition; Show is
                // kept from the saved copy but forced on for Required columns.
                c.Title = iColumnSettingsFields.Title  ;
                
                // key/id/QuerySetting: 将TableSettings.THIS中的值赋给customs
                c.Key = iColumnSettingsFields.Key;
                c.Id = iColumnSettingsFields.Id;
                c.QuerySettings = iColumnSettingsFields.QuerySettings;
                c.Clickable = iColumnSettingsFields.Clickable;
                c.Show = c.Show || iColumnSettingsFields.Required;
            });

            // Defined columns whose Key matches no kept saved column are appended after them in
            // their defined order.
            var incomings = settings
                .Where(s => iAllowedCustoms.FindIndex(c => c.Key == s.Key) < 0)
                .ToList();

            // Cleared and refilled in place so the caller's list reference sees the result: saved
            // columns sorted by Order, then the rest.
            settings.RemoveAll(_ => true);
            settings.AddRange(iAllowedCustoms.OrderBy(c => c.Order));
            settings.AddRange(incomings);

            return true;
        }

        public static bool SaveTablePreference(List<ColumnSettings> settings, Func<string,bool> Saver)
        {
            // A null list or saver returns false without serializing.
            if (settings == null || Saver == null) { return false; }

            var json = JsonConvert.SerializeObject(settings);
            return Saver(json);
        }


        private static TableSettings CreateWithFittestConstructor(
            string name, string language, string[] extraArgs)
        {
            // With no extras only the factory's name-and-language path is used, with no
            // constructor search.
            if (extraArgs == null || extraArgs.Length == 0) { return s_tableFactory.Create(name, language); }

            // A name the factory has no type for yields null.
            var type = s_tableFactory.TypeOf(name);
            if (type == null) { return null; }

            // Language is always the first argument; e.g. language "en" with extras ["a","b"]
            // gives ["en","a","b"].
            var args = new List<string>() { language }.Concat(extraArgs).ToArray();

            // A constructor fits when args do not outnumber its parameters and cover all those
            // without defaults; e.g. 3 args fit (string, string, Guid, int = 0) but not (string,
            // string).
            Predicate<ParameterInfo[]> Fitnessed = pis => args.Length <= pis.Length
                && args.Length >= pis.Count(p => !p.HasDefaultValue);

            // Converts each arg by its parameter type: strings pass through, Guid and enum values
            // are parsed, anything else is read as JSON; Zip yields one object per arg.
            Func<ParameterInfo[], object[]> ConvToObj = pis => 
                args.Zip(pis, (arg, pi) =>
                {
                    if (pi.ParameterType == typeof(string)) { return arg; }
                    if (pi.ParameterType == typeof(Guid)) { return Guid.Parse(arg); }
                    if (pi.ParameterType.IsSubclassOf(typeof(Enum))) { return Enum.Parse(pi.ParameterType, arg); }
                    else { return JsonConvert.DeserializeObject(arg, pi.ParameterType); }
                }
                ).ToArray();

            // The first constructor that fits, converts and runs wins.
            foreach (var constructorInfo in type.GetConstructors().OrderByDescending(ci => ci, Fittness))
            {
                var parameterInfos = constructorInfo.GetParameters();
                if (Fitnessed(parameterInfos))
                {
                    try
                    {
                        var args_in_obj = ConvToObj(parameterInfos);
                        s_logger.Debug("Try call {0} with args {1}.", constructorInfo, args_in_obj);
                        return constructorInfo.Invoke(args_in_obj) as TableSettings;
                    }
                    catch (TargetInvocationException ex) when (ex.InnerException is ArgumentException)
                    {
                        // An ArgumentException thrown inside a constructor ends the search and
                        // surfaces as a new ArgumentException.
                        throw new ArgumentException();
                    }
                    catch (Exception)
                    {
                        // Any other failure, including a parse error while converting the args,
                        // moves on to the next constructor.
                        continue;
                    }
                }
            }

            // Reached when no fitting constructor succeeded.
            return null;
        }
    }
}
