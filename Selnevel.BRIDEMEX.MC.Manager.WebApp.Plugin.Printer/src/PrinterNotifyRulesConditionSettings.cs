/*
 * Builds the condition choices for printer notification rules. ConditionSettings adds a Key and a
 * Title, serialized as "key" and "title", to the filter type and parameters kept by
 * FilterSettings. Get returns a fresh list of ten conditions in fixed order: multi-select lists
 * built from the severity-level, training-level and status enums, a checkbox list of alert codes
 * from Alert.MakeFilterParams, and six numeric ranges with no parameters. The two enum helpers
 * differ only in the option value they produce: CreateParams gives the numeric value and
 * CreateParamsAsString gives the member name.
 */
namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.Printer.Models
{
    #region using

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Manager.TableUtils;
    using Newtonsoft.Json;
    using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.StatusMonitor;
    using static Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.StatusMonitor.Alert;
    using static Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.StatusMonitor.PrinterUIStatus;

    #endregion

    /// <summary>
    /// Contain condition of rule setting
    /// </summary>
    public class ConditionSettings : FilterSettings
    {
        #region Constructors

        /// <summary>
        /// Both constructors forward the type and parameters to FilterSettings and then set Key and
        /// Title; this one takes the FilterType enum, and the next takes the type as a string.
        /// </summary>
        public ConditionSettings(FilterType type, string key, string title, params FilterParam[] @params)
            : base(type, @params)
        {
            this.Key = key;
            this.Title = title;
        }

        public ConditionSettings(string type, string key, string title, params FilterParam[] @params)
            : base(type, @params)
        {
            this.Key = key;
            this.Title = title;
        }

        #endregion Constructors

        #region Public methods and operators

        /// <summary>
        /// Key that Field name 
        /// </summary>
        [JsonProperty("key")]
        public string Key { get; set; }

        /// <summary>
        /// Display in view
        /// </summary>
        [JsonProperty("title")]
        public string Title { get; set; }

        #endregion Public methods and operators
    }

    public static class PrinterNotifyRulesConditionSettings
    {
        #region Public methods and operators

        /// <summary>
        /// X is applied to every title and every enum option label key; lang is used only for the
        /// alert code options.
        /// </summary>
        public static ICollection<ConditionSettings> Get(Func<string, string> X, string lang)
        {
            // Prefix shared by the condition titles, so the severity title comes from
            // X("notification-rules-edit.notify.severity-level").
            const string DialogRelatedPath = "notification-rules-edit.notify.";
            return
                new List<ConditionSettings>
                    {
                        new ConditionSettings(
                            FilterSettings.FilterType.MultiSelect,
                            "SeverityLevel",
                            X(DialogRelatedPath + "severity-level"),
                            CreateParams<PrtAlertSeverityLevelTC>(X, "prtAlertSeverityLevel.")),

                        new ConditionSettings(
                            FilterSettings.FilterType.MultiSelect,
                            "TrainingLevel",
                            X(DialogRelatedPath + "training-level"),
                            CreateParams<PrtAlertTrainingLevelTC>(X, "prtAlertTrainingLevel.")),

                        new ConditionSettings(
                            FilterSettings.FilterType.MultiSelectCheckbox,
                            "AlertCode",
                            X(DialogRelatedPath + "alert-code"),
                            Alert.MakeFilterParams(lang)),

                        new ConditionSettings(
                            FilterSettings.FilterType.NumericRange,
                            "TonerLevel",
                            X(DialogRelatedPath + "toner-level")),
                        new ConditionSettings(
                            FilterSettings.FilterType.NumericRange,
                            "Opc",
                            X(DialogRelatedPath + "opc")),
                        new ConditionSettings(
                            FilterSettings.FilterType.NumericRange,
                            "PaperRemaining",
                            X(DialogRelatedPath + "paper-remaining")),
                        new ConditionSettings(
                            FilterSettings.FilterType.NumericRange,
                            "Developer",
                            X(DialogRelatedPath + "developer")),
                        new ConditionSettings(
                            FilterSettings.FilterType.NumericRange,
                            "WasteToner",
                            X(DialogRelatedPath + "waste-toner")),
                        new ConditionSettings(
                            FilterSettings.FilterType.NumericRange,
                            "Staples",
                            X(DialogRelatedPath + "staples")),

                        new ConditionSettings(
                            FilterSettings.FilterType.MultiSelect,
                            "Status",
                            X(DialogRelatedPath + "status"),
                            CreateParamsAsString<StatusTC>(X, "status.")),
                    };
        }

        /// <summary>
        /// Turns each member of enum T into a FilterParam whose label is X of the prefix plus the
        /// member name and whose value is the member's number as text. For example, a member Member
        /// = 3 with prefix "prtAlertSeverityLevel." gives label X("prtAlertSeverityLevel.Member")
        /// and value "3".
        /// </summary>
        private static FilterParam[] CreateParams<T>(Func<string, string> X, string prefixResourceKey)
        {
            // T must be an enum or Enum.GetValues throws; Convert.ToInt32 throws OverflowException
            // for a member whose value does not fit in an Int32.
            var result = from object item in Enum.GetValues(typeof(T))
                         let enumItem = Enum.Parse(typeof(T), item.ToString()) as Enum
                         select new FilterParam(X(prefixResourceKey + item), Convert.ToInt32(enumItem).ToString());
            return result.ToArray();
        }

        /// <summary>
        /// Create Multiple Checkbox value, as an enum string
        /// </summary>
        /// <typeparam name="T">Assume enum class</typeparam>
        /// <param name="X">Resource translation function</param>
        /// <param name="prefixResourceKey">Prefix of the resource key for each enum value</param>
        /// <returns>Filter parameters, one per enum value</returns>
        private static FilterParam[] CreateParamsAsString<T>(Func<string, string> X, string prefixResourceKey)
        {
            // Here the option value is the member name itself, so for StatusTC the stored value is
            // the name rather than its number; the label key is still the prefix plus the name,
            // such as "status." followed by the name.
            var result = from object item in Enum.GetValues(typeof(T))
                         let enumItem = Enum.Parse(typeof(T), item.ToString())
                         select new FilterParam(X(prefixResourceKey + item), item.ToString());
            return result.ToArray();
        }

        #endregion Public methods and operators
    }

}
