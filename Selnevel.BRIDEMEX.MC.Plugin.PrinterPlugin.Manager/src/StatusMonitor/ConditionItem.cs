/*
 * Turns one filter row received as JSON (a name, an operation string and a list of values) into
 * the tester objects used to compare printer status snapshots. A row named Status becomes a single
 * ValueTester over the device status. Every other row goes to ToCollectionTester, which tries the
 * alert, input, marker-supply and finisher-supply builders in turn. Their name lists share no
 * entries, so at most one of them builds. Input and supply builders ignore Operation and pair a
 * test on the new value with an opposite test on the previous value, so a match means a threshold
 * was crossed between two snapshots. All lookup tables are static and shared by every instance.
 */
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.StatusMonitor
{
    public class ConditionItem
    {
        #region property name

        /// <summary>
        /// Filter names compared against Name; rows carrying AlertCode, SeverityLevel or
        /// TrainingLevel go to the alert builder.
        /// </summary>
        public const string SEVERITY_LEVEL = "SeverityLevel";
        public const string TRAINING_LEVEL = "TrainingLevel";
        public const string ALERT_CODE = "AlertCode";

        public const string TONER_LEVEL = "TonerLevel";
        public const string OPC = "Opc";
        public const string PAPER_REMAINING = "PaperRemaining";
        public const string WASTE_TONER = "WasteToner";
        public const string DEVELOPER = "Developer";
        /// <summary>
        /// The only name that IsValueTester accepts; every other value, including names listed
        /// nowhere, is treated as a collection row.
        /// </summary>
        public const string DEVSTATUS = "Status";
        public const string STAPLES = "Staples";
        /// <summary>
        /// Staples counted as a marker supply, kept apart from STAPLES, which the finisher-supply
        /// builder handles; both carry type code 32 but are tested in different collections.
        /// </summary>
        internal const string STAPLES_PrtMarkerSupplies = "Staples3805";
        public const string UPS = "Ups";
        /// <summary>
        /// Collection names chosen in CreateAlertTesterIfAlert: Downs for Resolved, Flats for
        /// Continuation, Ups otherwise.
        /// </summary>
        public const string DOWNS = "Downs";
        public const string FLATS = "Flats";

        /// <summary>
        /// Property paths the testers read; the NewAlert and PrevAlert duration pair detects the
        /// poll at which an alert's duration first reaches a limit.
        /// </summary>
        public const string PRT_ALERT_CODE = "PrtAlertCode";
        public const string PRT_SEVERITY_LEVEL = "PrtAlertSeverityLevel";
        public const string PRT_TRAINING_LEVEL = "PrtAlertTrainingLevel";
        public const string PRT_NEWALERT_DURATIONMIN = "NewAlert.DurationMinutes";
        public const string PRT_PREVALERT_DURATIONMIN = "PrevAlert.DurationMinutes";
        public const string PREVINPUT_PERCENT = "PrevInput.Percent";
        public const string SUPPLIES = "Supplies";
        public const string INPUTS = "Inputs";
        public const string FIN_SUPPLIES = "FinSupplies";

        /// <summary>
        /// Paths of the type field that narrows a supply or finisher-supply collection to the codes
        /// listed in suppliesTypeMap.
        /// </summary>
        public const string SUPPLY_TYPE = "NewSupplies.PrtMarkerSuppliesType";
        public const string FIN_SUPPLY_TYPE = "NewFinSupply.FinSupplyType";

        #endregion property name

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "operation")]
        public string Operation { get; set; }

        [JsonProperty(PropertyName = "values")]
        public ICollection<string> Values { get; set; }

        /// <summary>
        /// True only for the Status row; the check is an exact, case-sensitive string comparison.
        /// </summary>
        public bool IsValueTester()
        {
            return Name == DEVSTATUS;
        }

        /// <summary>
        /// Everything that is not Status, so an unrecognised name still reaches ToCollectionTester,
        /// where it yields null.
        /// </summary>
        public bool IsCollectionTester()
        {
            return !IsValueTester();
        }

        /// <summary>
        /// Names routed to CreateInputTesterIfInput.
        /// </summary>
        private readonly string[] InputItemNames = new string[] { PAPER_REMAINING };

        private readonly string[] AlertItemNames = new string[] { ALERT_CODE, SEVERITY_LEVEL, TRAINING_LEVEL };

        /// <summary>
        /// Maps the JSON operation string to a tester operator; only the status and alert paths
        /// read it, and a string missing here, or in a different case, makes the indexer throw
        /// KeyNotFoundException.
        /// </summary>
        private static readonly IDictionary<string, ValueTester.Op> OpMapFilterToTester
            = new Dictionary<string, ValueTester.Op>() {
                { "Equal", ValueTester.Op.Eeq},
                { "NotEqual", ValueTester.Op.Neq},
                { "GreaterThan", ValueTester.Op.Gt},
                { "LessThan", ValueTester.Op.Lt},
                { "GreaterThanOrEqual", ValueTester.Op.Gteq},
                { "LessThanOrEqual", ValueTester.Op.Lteq},
                { "Contains", ValueTester.Op.Contain},
                { "StartsWith", ValueTester.Op.StartWith},
                { "EndsWith", ValueTester.Op.EndWith},
                { "Between", ValueTester.Op.Between},
                { "In", ValueTester.Op.In},
            };

        /// <summary>
        /// Maps a filter name to the property path its tester reads. Several supply names share
        /// NewSupplies.Percent, so the type tester built beside it is what tells them apart. Names
        /// absent here throw in the builders' indexers.
        /// </summary>
        private static readonly IDictionary<string, string> toTesterName = new Dictionary<string, string>
        {
            { DEVSTATUS, "NewStatus.Status"},
            { SEVERITY_LEVEL, PRT_SEVERITY_LEVEL},
            { TRAINING_LEVEL, PRT_TRAINING_LEVEL},
            { ALERT_CODE, PRT_ALERT_CODE},

            { PAPER_REMAINING, "NewInput.Percent"},
            { TONER_LEVEL, "NewSupplies.Percent"},
            { OPC, "NewSupplies.Percent"},
            { WASTE_TONER, "NewSupplies.Percent"},
            { DEVELOPER, "NewSupplies.Percent"},
            { STAPLES, "NewFinSupply.Percent"},
            { STAPLES_PrtMarkerSupplies, "NewSupplies.Percent"},
        };

        /// <summary>
        /// Every DevStatus name except Unknown, built once; a Resolved status filter takes its
        /// complement from this list.
        /// </summary>
        private static readonly string[] AllStatusValues = Enum.GetValues(typeof(DevStatus))
            .Cast<DevStatus>().Where(s => s != DevStatus.Unknown).Select(s => s.ToString()).ToArray();

        private static readonly string[] SuppliesItemNames =
            new string[] { OPC, TONER_LEVEL, WASTE_TONER, DEVELOPER, STAPLES_PrtMarkerSupplies };

        /// <summary>
        /// Type codes per supply name; one code produces an equality test and several an In test,
        /// so TonerLevel, with four codes, uses In.
        /// </summary>
        private static readonly IDictionary<string, string[]> suppliesTypeMap = new Dictionary<string, string[]>()
        {
            { OPC, new string[] { "9" } },
            { WASTE_TONER, new string[] { "4", "8" } },
            { TONER_LEVEL, new string[] { "3", "5", "6", "21" } },
            { DEVELOPER, new string[] { "10" } },
            { STAPLES, new string[] { "32" } },
            { STAPLES_PrtMarkerSupplies, new string[] { "32" } }
        };

        /// <summary>
        /// The only finisher-supply name; it does not appear in SuppliesItemNames.
        /// </summary>
        private static readonly string[] FinSuppliesItemNames = new string[] { STAPLES };

        /// <summary>
        /// Convert to ValueTester for comparation
        /// </summary>
        /// <param name="ev"></param>
        /// <returns></returns>
        public ValueTester ToValueTester(ErrorEvent ev)
        {
            // Non-status rows get null here; UiCondition only sends Status rows.
            if (!IsValueTester()) return null;

            return new ValueTester
            {
                Name = toTesterName[Name],
                Operator = OpMapFilterToTester[Operation],
                Values = GetStatusTesterValues(this.Values, ev)
            };
        }

        private string[] GetStatusTesterValues(ICollection<string> values, ErrorEvent ev)
        {
            // Occured and OccuredOrResolved match the listed statuses directly.
            if (ev.Type == ErrorEvent.EventType.Occured || ev.Type == ErrorEvent.EventType.OccuredOrResolved)
            {
                return values.ToArray();
            }
            // Resolved inverts the list: if the filter holds one status name, the tester matches
            // any of the remaining non-Unknown names. Values must match enum names exactly, as
            // Except uses the default string comparer.
            if (ev.Type == ErrorEvent.EventType.Resolved)
            {
                return AllStatusValues.Except(values).ToArray();
            }
            // Any other type, such as Continuation, gives an empty value list.
            return Array.Empty<string>();
        }

        public CollectionTester ToCollectionTester(ErrorEvent ev)
        {
            CollectionTester tester;
            // The first non-null result wins; since the four name lists share no entries, at most
            // one builder can match, and a Continuation event only produces something for alert
            // names.
            if (null != (tester = CreateAlertTesterIfAlert(ev))) return tester;
            if (null != (tester = CreateInputTesterIfInput(ev))) return tester;
            if (null != (tester = CreateSupplyTesterIfSupply(ev))) return tester;
            if (null != (tester = CreateFinSupplyTesterIfFinSupply(ev))) return tester;
            return null;
        }

        public static string GetTesterPropertName(string key)
        {
            // A missing or null key is swallowed and reported as an empty string rather than an
            // exception.
            try
            {
                return toTesterName[key];
            }
            catch { }

            return string.Empty;
        }

        public static string[] GetTesterValues(string key)
        {
            try
            {
                // Returns the array stored in the map itself, shared with every supply tester
                // built for that name; unknown or null keys give an empty array.
                return suppliesTypeMap[key];
            }
            catch { }

            return Array.Empty<string>();
        }

        public static string GetContinuationTestName(string name)
        {
            // Prefixes the mapped path, so AlertCode becomes NewAlert.PrtAlertCode; unlike
            // GetTesterPropertName, an unmapped name throws KeyNotFoundException.
            return "NewAlert." + toTesterName[name];
        }

        private bool IsSuppliesName(string name)
        {
            return SuppliesItemNames.Contains(name);
        }

        /// <summary>
        /// Create a CollectionTester which tests supply with the value
        /// </summary>
        /// <param name="ev">the comparing standard</param>
        /// <returns></returns>
        private CollectionTester CreateSupplyTesterIfSupply(ErrorEvent ev)
        {
            // Continuation has no supply form, so this returns null even for supply names.
            var isNotSupplies = !IsSuppliesName(this.Name);
            if (isNotSupplies || ev.Type == ErrorEvent.EventType.Continuation)
            {
                return null;
            }

            // All three tests must hold: the new percent is past the threshold, the type code
            // matches, and the previous percent was on the other side. With threshold 10 and
            // Occured, a drop from 15 to 8 matches (8 <= 10, 15 > 10), while a following poll from
            // 8 to 7 fails the previous-percent test, so the condition fires once per crossing.
            return new CollectionTester
            {
                Name = SUPPLIES,
                Operator = CollectionTester.Op.AndAlso,
                Testers = new ValueTester[]
                {
                    new ValueTester
                    {
                        // Operation is not consulted here; the direction comes only from the event
                        // type.
                        Name = toTesterName[Name],
                        Operator = GetSuppliesOperator(Name, ev.Type, isNewSupplies: true),
                        Values = this.Values.ToArray()
                    },

                    new ValueTester {
                        Name = SUPPLY_TYPE,
                        Operator = (suppliesTypeMap[Name].Count() > 1) ? ValueTester.Op.In: ValueTester.Op.Eeq,
                        Values = suppliesTypeMap[Name]
                    },

                    new ValueTester
                    {
                        // the percent value previous
                        Name = "PrevSupplies.Percent",
                        Operator = GetSuppliesOperator(Name, ev.Type, isNewSupplies: false),
                        Values = this.Values.ToArray()
                    }
                }
            };
        }

        private bool IsFinSupplyName(string name)
        {
            return FinSuppliesItemNames.Contains(name);
        }

        /// <summary>
        /// Create a CollectionTester which tests finisher supply with the value
        /// </summary>
        /// <param name="ev">the comparing standard</param>
        /// <returns></returns>
        private CollectionTester CreateFinSupplyTesterIfFinSupply(ErrorEvent ev)
        {
            // Same shape as the supply builder but reading the NewFinSupply and PrevFinSupply
            // paths and the finisher type field; Staples has one code, so its type test is an
            // equality.
            var isNotFinSupplies = !IsFinSupplyName(this.Name);
            if (isNotFinSupplies || ev.Type == ErrorEvent.EventType.Continuation)
            {
                return null;
            }

            return new CollectionTester
            {
                Name = FIN_SUPPLIES,
                Operator = CollectionTester.Op.AndAlso,
                Testers = new ValueTester[]
                {
                    new ValueTester
                    {
                        Name = toTesterName[Name],
                        Operator = GetSuppliesOperator(Name, ev.Type, isNewSupplies: true),
                        Values = this.Values.ToArray()
                    },

                    new ValueTester {
                        Name = FIN_SUPPLY_TYPE,
                        Operator = (suppliesTypeMap[Name].Count() > 1) ? ValueTester.Op.In: ValueTester.Op.Eeq,
                        Values = suppliesTypeMap[Name]
                    },

                    new ValueTester
                    {
                        // the percent value previous
                        Name = "PrevFinSupply.Percent",
                        Operator = GetSuppliesOperator(Name, ev.Type, isNewSupplies: false),
                        Values = this.Values.ToArray()
                    }
                }
            };
        }

        /// <summary>
        /// Picks the crossing direction: Resolved uses Gt for the new value and Lteq for the
        /// previous one (rising above the threshold), any other type the reverse (falling to or
        /// below it).
        /// </summary>
        private ValueTester.Op GetSuppliesOperator(String name, ErrorEvent.EventType type, bool isNewSupplies)
        {
            // & and && bind tighter than ||, so this reads as (Resolved and new) or (not Resolved
            // and previous).
            if (type == ErrorEvent.EventType.Resolved & isNewSupplies
                || type != ErrorEvent.EventType.Resolved && !isNewSupplies)
            {
                return ValueTester.Op.Gt;
            }

            return ValueTester.Op.Lteq;
        }

        private bool IsInputName(string name)
        {
            return InputItemNames.Contains(name);
        }

        private CollectionTester CreateInputTesterIfInput(ErrorEvent ev)
        {
            // Continuation has no input form and returns null.
            if (!IsInputName(this.Name) || ev.Type == ErrorEvent.EventType.Continuation)
            {
                return null;
            }
            // Four tests must all hold: the new percent crossed the threshold in the event's
            // direction, the new percent is at least 0 so negative readings never match, the input
            // type is not 5, and the previous percent lay on the other side. With threshold 20 and
            // Occured, a move from 25 to 20 matches; with Resolved, a move from 20 to 25 does.
            return new CollectionTester
            {
                Name = INPUTS,
                Operator = CollectionTester.Op.AndAlso,
                Testers = new ValueTester[]
                {
                    new ValueTester {
                        // Operation is ignored; Resolved means rising above the values, any other
                        // type falling to or below them.
                        Name = toTesterName[Name],
                        Operator = ev.Type == ErrorEvent.EventType.Resolved ? ValueTester.Op.Gt : ValueTester.Op.Lteq,
                        Values = this.Values.ToArray()
                    },

                    new ValueTester {
                        Name = toTesterName[Name],
                        Operator = ValueTester.Op.Gteq,
                        Values = new string[] { 0.ToString() }
                    },

                    new ValueTester {
                        Name = "NewInput.PrtInputType",
                        Operator = ValueTester.Op.Neq,
                        Values = new string[] { 5.ToString() }
                    },

                    new ValueTester {
                        Name = PREVINPUT_PERCENT,
                        Operator = ev.Type == ErrorEvent.EventType.Resolved ? ValueTester.Op.Lteq : ValueTester.Op.Gt,
                        Values = this.Values.ToArray()
                    },
                }
            };
        }

        private bool IsAlertName(string name)
        {
            return AlertItemNames.Contains(name);
        }

        private CollectionTester CreateAlertTesterIfAlert(ErrorEvent ev)
        {
            // Alert rows are the only ones that also handle Continuation.
            if (!IsAlertName(this.Name))
            {
                return null;
            }
            switch (ev.Type)
            {
                case ErrorEvent.EventType.Occured:
                case ErrorEvent.EventType.Resolved:
                case ErrorEvent.EventType.OccuredOrResolved:
                    // Occured and OccuredOrResolved both go to Ups and Resolved to Downs; the
                    // single test applies the row's own operation to the mapped alert path.
                    return new CollectionTester
                    {
                        Name = ev.Type == ErrorEvent.EventType.Resolved ? DOWNS : UPS,
                        Operator = CollectionTester.Op.AndAlso,
                        Testers = new ValueTester[]
                        {
                            new ValueTester {
                                Name = toTesterName[Name],
                                Operator = OpMapFilterToTester[Operation],
                                Values = this.Values.ToArray()
                            }
                        }
                    };

                // Continuation matches when the current alert's duration has reached ev.Duration
                // but the previous one had not, so it matches on one poll only. With Duration 30,
                // previous 25 and new 31 match; on the next poll, previous 31 fails the Lt test.
                case ErrorEvent.EventType.Continuation:
                    return new CollectionTester
                    {
                        Name = FLATS,
                        Operator = CollectionTester.Op.AndAlso,
                        Testers = new ValueTester[]
                        {
                            new ValueTester {
                                Name = GetContinuationTestName(Name),
                                Operator = OpMapFilterToTester[Operation],
                                Values = this.Values.ToArray()
                            },

                            new ValueTester
                            {
                                Name = PRT_NEWALERT_DURATIONMIN,
                                Operator = ValueTester.Op.Gteq,
                                Values = new string[] { ev.Duration.ToString() }
                            },

                            new ValueTester {
                                Name = PRT_PREVALERT_DURATIONMIN,
                                Operator = ValueTester.Op.Lt,
                                Values = new string[] { ev.Duration.ToString() }
                            }
                        }
                    };

                // Any other event type builds nothing.
                default: return null;
            }
        }
    }
}
