/*
 * Turns printer status updates into notifications. A static cache maps each notification rule in
 * the "PrinterStatusMonitor" category to its parsed condition; the cache is built before the type
 * is first used and rebuilt whenever the rule provider signals a change for that category. For
 * each update, OnNext looks up the printer, builds a PrinterStatusDiff between the previous and
 * new statuses, and runs every cached rule's tests against it. It sends a notification for each
 * rule that has at least one matching test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Manager.Notice;
using Selnevel.BRIDEMEX.MC.Manager.Notice.Model;
using Selnevel.BRIDEMEX.MC.Node.Model;
using NLog;
using Newtonsoft.Json;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.PrinterDevice;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.StatusMonitor
{
    class PrinterStatusNotifyObserver : IObserver<PrinterStatusUpdate>
    {
        private static Logger s_logger = LogManager.GetCurrentClassLogger();
        private static IDictionary<NotificationRule, PrinterStatusNotifyCondition> m_rulesCache;
        private static readonly object s_locker = new object();

        static PrinterStatusNotifyObserver()
        {
            MakeRulesCache();
            NotificationRuleProvider.Subscribe("PrinterStatusMonitor", RebuildRulesCache);
        }

        public static void RebuildRulesCache()
        {
            MakeRulesCache();
        }

        static void MakeRulesCache()
        {
            // The lock serialises builds started at type initialisation and by rule-change
            // callbacks; the new dictionary is assigned to the field only once it is complete.
            lock (s_locker)
            {
                using (var provider = new NotificationRuleProvider())
                {
                    // A rule whose condition JSON cannot be read is logged and skipped; a duplicate
                    // rule key still throws in Dictionary.Add and leaves the whole cache unbuilt.
                    m_rulesCache = provider.GetNotifications("PrinterStatusMonitor").Aggregate(new Dictionary<NotificationRule, PrinterStatusNotifyCondition>(), (cache, rule) =>
                    {
                        PrinterStatusNotifyCondition condition;
                        try
                        {
                            // Conditions are stored in their UI form and are converted into the
                            // tester form before they are cached.
                            condition = JsonConvert.DeserializeObject<PrinterStatusUiNotifyCondition>(rule.Conditions).ToObserve().ToNotifyCondition();
                        }
                        catch (JsonException e)
                        {
                            s_logger.Warn("rule:{0} has unreadable conditions: {1}", rule.Name, e.Message);
                            return cache;
                        }
                        cache.Add(rule, condition);
                        return cache;
                    });
                }
            }
        }

        public void OnNext(PrinterStatusUpdate update)
        {
            PrinterDevice.Model.Printer printer;
            using (var provider = new PrinterProvider())
            {
                printer = provider.GetPrinter(update.DeviceId);
            }
            // Updates for devices that are not known printers are ignored.
            if (printer == null) return;
            // A previous status without alert data becomes a status-only placeholder. A missing
            // previous status stays null, and the diff then treats it as having no previous alerts
            // or entries.
            var prevStatus = update.PrevStatus?.GetAlerts<PrinterStatus>();
            var newStatus = update.NewStatus.GetAlerts<PrinterStatus>() ?? new PrinterStatus(update.NewStatus.Status);
            if (prevStatus == null && update.PrevStatus != null) prevStatus = new PrinterStatus(update.PrevStatus.Status);
            var diff = new PrinterStatusDiff(printer, newStatus, prevStatus);

            // foreach reads m_rulesCache once, so a rebuild during this loop replaces the field
            // without changing the dictionary being walked.
            foreach (var rule in m_rulesCache)
            {
                try
                {
                    var tests = rule.Value.Test(update.DeviceId, diff);
                    if (tests.Count == 0) continue;
                    s_logger.Info("rule:{0}, device: {1}", rule.Key.Name, update.DeviceId);
                    var notifyCreator = new NotifyContentsCreator(diff, tests.ToList(),newStatus.Colors);
                    if (!string.IsNullOrWhiteSpace(rule.Key.Options))
                    {
                        // Options is a JSON object of named boolean flags, passed on to the
                        // contents creator.
                        notifyCreator.Options = JsonConvert.DeserializeObject<IDictionary<string, bool>>(rule.Key.Options);
                    }
                    // The subject and message callbacks ignore the language argument passed in by
                    // Send and always use the rule's own Language.
                    rule.Key.Send((s,l) => CreateSubject(s, rule.Key.Language, notifyCreator), (m, l) => CreateMessage(m, rule.Key.Language, notifyCreator));
                }
                catch (Exception e)
                {
                    // A failure in one rule is logged at Debug level, and the loop goes on with
                    // the next rule.
                    s_logger.Debug(e);
                }
            }
        }

        static string CreateSubject(string template, string language, NotifyContentsCreator notifyCreator)
        {
            return notifyCreator.CreateSubject(template, language);
        }

        static string CreateMessage(string template, string language, NotifyContentsCreator notifyCreator)
        {
            return notifyCreator.CreateMessage(template, language);
        }

        public void OnCompleted()
        {
        }

        public void OnError(Exception error)
        {
        }
    }
}
