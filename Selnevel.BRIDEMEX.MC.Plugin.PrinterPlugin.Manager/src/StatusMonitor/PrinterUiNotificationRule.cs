/*
 * Converts notification rules between their stored form (NotificationRule, whose conditions,
 * destination and options are JSON strings) and an editable UI form, and derives the data handed
 * to observers. CreateFrom parses the stored strings into UI fields. ToNotificationRule serializes
 * them back, turning each UiCondition into a Condition that carries its testers. For the "Email"
 * sender the destination JSON is rewritten between EmailDestination and MailDestination, keeping
 * only Tos and Ccs, while other senders pass it through. ToObserve adds a renamed "Staples3805"
 * copy beside each condition that tests "Staples", and ToNotifyCondition flattens every
 * condition's testers into one list.
 */
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
using Selnevel.BRIDEMEX.MC.Manager.Notice;
using Selnevel.BRIDEMEX.MC.Manager.Notice.Destination;
using Selnevel.BRIDEMEX.MC.Manager.Notice.Model;
using Selnevel.BRIDEMEX.MC.TaskControl.SendMailService;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Net.Mail;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.StatusMonitor
{
    public class PrinterUiNotificationRule
    {
        /// <summary>
        /// A fresh id is generated for each new instance; CreateFrom and JSON input carrying
        /// notificationId overwrite it.
        /// </summary>
        [JsonProperty("notificationId")]
        public Guid NotificationId { get; set; } = Guid.NewGuid();

        [JsonProperty("category")]
        public string Category { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("groupIds")]
        public Guid[] GroupIds { get; set; }

        [JsonProperty("uiConditions")]
        public UiCondition[] UiConditions { get; set; }

        [JsonProperty("sender")]
        public string Sender { get; set; }

        [JsonProperty("destination")]
        public string Destination { get; set; }

        [JsonProperty("subject")]
        public string Subject { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("language")]
        public string Language { get; set; }

        /// <summary>
        /// The priority travels as its enum name, such as "High", rather than a number.
        /// </summary>
        [JsonProperty(PropertyName = "priority")]
        [JsonConverter(typeof(StringEnumConverter))]
        public MailPriority Priority { get; set; }

        [JsonProperty(PropertyName = "options")]
        public IDictionary<string, bool> Options { get; set; }

        /// <summary>
        /// Returns null for a null rule. Blank or whitespace Options become an empty dictionary.
        /// Conditions are read as PrinterStatusUiNotifyCondition, and only each condition's
        /// UiCondition and the group ids are kept; the stored testers are dropped.
        /// </summary>
        public static PrinterUiNotificationRule CreateFrom(NotificationRule rule)
        {
            if (rule == null) return null;

            var ret = new PrinterUiNotificationRule
            {
                NotificationId = rule.NotificationId,
                Name = rule.Name,
                Category = rule.Category,
                Sender = rule.Sender,
                Subject = rule.Subject,
                Message = rule.Message,
                Language = rule.Language,
                Priority = rule.Priority,
                Options = !string.IsNullOrWhiteSpace(rule.Options) ? JsonConvert.DeserializeObject<IDictionary<string, bool>>(rule.Options) : new Dictionary<string, bool>(),
            };

            ret.Destination = DestinationToUiDestination(rule.Sender, rule.Destination);

            var cond = JsonConvert.DeserializeObject<PrinterStatusUiNotifyCondition>(rule.Conditions);
            // Collects each condition's UiCondition in its original order.
            ret.UiConditions = cond.Conditions.Aggregate(new List<UiCondition>(), (list, y) =>
            {
                list.Add(y.UiCondition);
                return list;
            }).ToArray();
            ret.GroupIds = cond.GroupIds;

            return ret;
        }

        /// <summary>
        /// Only Tos and Ccs survive the Email conversion; any other EmailDestination fields are not
        /// carried into the UI form.
        /// </summary>
        private static string DestinationToUiDestination(string sender, string destination)
        {
            switch (sender)
            {
                case "Email":
                    var dest = JsonConvert.DeserializeObject<EmailDestination>(destination);
                    return JsonConvert.SerializeObject(new MailDestination
                    {
                        Tos = dest.Tos,
                        Ccs = dest.Ccs,
                    });

                // "Webhook" and any unrecognised sender return the destination string as is.
                case "Webhook":
                default:
                    return destination;
            }
        }

        /// <summary>
        /// Rebuilds testers from the UI conditions through PrinterStatusUiNotifyCondition.Create,
        /// so the stored conditions always match the current UiConditions.
        /// </summary>
        public NotificationRule ToNotificationRule()
        {
            var cond = PrinterStatusUiNotifyCondition.Create(GroupIds, UiConditions);
            return new NotificationRule
            {
                NotificationId = NotificationId,
                Name = Name,
                Category = Category,
                Conditions = JsonConvert.SerializeObject(cond),
                Sender = Sender,
                Destination = UiDestinationToDestination(Sender, Destination),
                Priority = Priority,
                Subject = Subject,
                Message = Message,
                Language = Language,
                Options = JsonConvert.SerializeObject(Options),
            };
        }

        /// <summary>
        /// Mirror of DestinationToUiDestination: an Email destination is read in the UI shape and
        /// written back in the stored shape with Tos and Ccs.
        /// </summary>
        private static string UiDestinationToDestination(string sender, string destination)
        {
            switch (sender)
            {
                case "Email":
                    var dest = JsonConvert.DeserializeObject<MailDestination>(destination);
                    return JsonConvert.SerializeObject(new EmailDestination
                    {
                        Tos = dest.Tos,
                        Ccs = dest.Ccs,
                    });

                case "Webhook":
                default:
                    return destination;
            }
        }
    }

    /// <summary>
    /// ユーザーから編集可能な、通知条件です。
    /// </summary>
    public class PrinterStatusUiNotifyCondition
    {
        [JsonProperty("groupIds")]
        public Guid[] GroupIds { get; set; }

        [JsonProperty("conditions")]
        public Condition[] Conditions { get; set; }

        /// <summary>
        /// Wraps each UiCondition with Condition.Create, which builds its testers, in input order,
        /// and drops any null results.
        /// </summary>
        public static PrinterStatusUiNotifyCondition Create(Guid[] groupIds, UiCondition[] uiConditions)
        {
            return new PrinterStatusUiNotifyCondition()
            {
                GroupIds = groupIds,
                Conditions = uiConditions.Aggregate(new List<Condition>(), (list, ui) =>
                {
                    list.Add(Condition.Create(ui));
                    return list;
                }).Where(x => x != null).ToArray()
            };
        }

        /// <summary>
        /// 編集可能な通知条件から、Observerへ渡す紐付けを取り出します。
        /// </summary>
        public PrinterStatusUiNotifyCondition ToObserve()
        {
            // Each condition is followed by its Staples3805 variant when it has one. For example,
            // [A with Staples, B] becomes [A, A', B].
            var conds = Conditions.Aggregate(new List<Condition>(), (lst, condition) =>
            {
                lst.Add(condition);

                var staple3805 = ToStaple3805(condition);
                if (staple3805 != null) lst.Add(staple3805);

                return lst;
            });

            return new PrinterStatusUiNotifyCondition()
            {
                GroupIds = GroupIds,
                Conditions = conds.ToArray()
            };
        }

        /// <summary>
        /// Returns null unless some item is named "Staples". Otherwise it copies the condition with
        /// every such item renamed to "Staples3805", keeping operation and values. Other items and
        /// the Event object are reused, not copied.
        /// </summary>
        private static UiCondition ToStaple3805(UiCondition uic)
        {
            bool hasStaples = uic.Conditions.Any(c => c.Name == "Staples");
            if (!hasStaples)
            {
                return null;
            }

            var _conditions = uic.Conditions.Select(c => {
                if (c.Name == "Staples") {
                    return new ConditionItem {
                        Name = "Staples3805",
                        Operation = c.Operation,
                        Values = c.Values
                    };
                }
                return c;
            });

            var result = new UiCondition()
            {
                Conditions = _conditions.ToArray(),
                Event = uic.Event
            };
            return result;
        }

        /// <summary>
        /// Rebuilds the variant through Condition.Create so that its testers match the renamed
        /// items.
        /// </summary>
        private static Condition ToStaple3805(Condition cond)
        {
            if (cond == null || cond.UiCondition == null)
            {
                return null;
            }
            var newUiCond = ToStaple3805(cond.UiCondition);
            return newUiCond != null ? Condition.Create(newUiCond) : null;
        }

        /// <summary>
        /// Concatenates the testers of all conditions in order, keeping the same group ids.
        /// </summary>
        public PrinterStatusNotifyCondition ToNotifyCondition()
        {
            return new PrinterStatusNotifyCondition()
            {
                Groups = GroupIds,
                Tests = Conditions.Aggregate(new List<ObjectTester>(), (tests, x) =>
                {
                    tests.AddRange(x.Testers);
                    return tests;
                })
            };
        }
    }

    public class Condition
    {
        [JsonProperty("uiCondition")]
        public UiCondition UiCondition { get; set; }

        [JsonProperty("testers")]
        public ObjectTester[] Testers { get; set; }

        /// <summary>
        /// Always adds a tester built with a null event. When the event type is OccuredOrResolved,
        /// a second tester is added for Resolved with the same duration. Null testers are
        /// discarded.
        /// </summary>
        public static Condition Create(UiCondition uiCondition)
        {
            var allTester = new List<ObjectTester>() { uiCondition.ToTester(null) };

            if (uiCondition.Event.Type == ErrorEvent.EventType.OccuredOrResolved)
            {
                allTester.Add(uiCondition.ToTester(new ErrorEvent() { Type = ErrorEvent.EventType.Resolved, Duration = uiCondition.Event.Duration }));
            }

            return new Condition()
            {
                UiCondition = uiCondition,
                Testers = allTester.Where(x => x != null).ToArray()
            };
        }
    }

    public class ErrorEvent
    {
        public enum EventType
        {
            Occured,
            Resolved,
            OccuredOrResolved,
            Continuation
        }

        /// <summary>
        /// The event type is read and written as its name, for example "OccuredOrResolved".
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty(PropertyName = "type")]
        public EventType Type { get; set; }

        [JsonProperty(PropertyName = "duration")]
        public int Duration { get; set; }
    }
}
