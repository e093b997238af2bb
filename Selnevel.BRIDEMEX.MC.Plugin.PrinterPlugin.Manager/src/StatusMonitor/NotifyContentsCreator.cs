/*
 * Turns a printer status change into localized notification text: a subject line and a
 * multi-section message body. Each public entry point first calls SetupLanguage, which stores the
 * lookup function X and the separator in instance fields that every private builder then reads, so
 * a later call with another language replaces them. CreateSubject fills a template with printer
 * properties, or a default chosen from Options and the "gdpr" flag. CreateMessage joins, in a
 * fixed order, an optional digest of the rule testers that fired, then device info, status and
 * alerts, inputs, supplies, finisher supplies, a detail link, and finally the caller's template
 * text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using Selnevel.BRIDEMEX.MC.Commons.ConfigProvider;
using Selnevel.BRIDEMEX.MC.Commons.Flagger;
using Selnevel.BRIDEMEX.MC.Commons.G10NUtils;
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.PrinterDevice.Model;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.StatusMonitor {
    /// <summary>
    ///     通知情報を作成する
    /// </summary>
    public class NotifyContentsCreator {
        /// <summary>
        /// Feature flag name checked through Flagger; when enabled, device info and the default
        /// subject show the hostname instead of IP and MAC, unless Options contains an "includeIp"
        /// key.
        /// </summary>
        private const string FlagGdpr = "gdpr";
        /// <summary>
        /// Read once when the type is initialized and shared by all instances;
        /// GetDeviceStatusDetailUri emits no link when it is null or whitespace.
        /// </summary>
        private static readonly string baseurl = SiteHelper.GetSiteUrl();

        /// <summary>
        ///     件名テンプレートに存在する記号とマップオブジェクト
        /// </summary>
        private static readonly Dictionary<string, Func<PrinterStatusDiff, string>> subjectTemplateMap = new Dictionary<string, Func<PrinterStatusDiff, string>>{
            {
                "$IPADDRESS",
                diff => diff.Printer.IPv4Address == null ? diff.Printer.IPv6Address?.ToString() : diff.Printer.IPv4Address.ToString()
            },
            {
                "$LOCATION",
                diff => diff.Printer.Location
            },
            {
                "$MANUFACTURER",
                diff => diff.Printer.Manufacturer
            },
            {
                "$DEVICENAME",
                diff => diff.Printer.DeviceName
            },
            {
                "$SERIALNUMBER",
                diff => diff.Printer.SerialNumber
            },
            {
                "$PRODUCTNAME",
                diff => diff.Printer.ProductName
            },
            {
                "$HOSTNAME",
                diff => diff.Printer.Hostname
            }
        };

        /// <summary>
        /// Rule testers whose matches produced this notification; null with the one-argument
        /// constructor, in which case CreateMessage skips the digest.
        /// </summary>
        private readonly List<ObjectTester> m_tests;
        private readonly PrinterStatusDiff m_diff;
        /// <summary>
        /// Colorant definitions handed to each MarkerSupplies wrapper; null with the one-argument
        /// constructor.
        /// </summary>
        private readonly ICollection<ColorantDto> m_colors;
        /// <summary>
        /// Localizer bound to the current language by SetupLanguage; it stays null until
        /// CreateSubject or CreateMessage has run, so the private builders depend on that call
        /// having happened first.
        /// </summary>
        private Func<string, string> X;
        /// <summary>
        /// Localized separator plus a trailing space, placed between a label and its value in
        /// device info and alert code lines.
        /// </summary>
        private string SEPARATER;

        /// <summary>
        /// Supplies what CreateSubject needs; CreateMessage still works, but without the digest and
        /// with null colorants.
        /// </summary>
        public NotifyContentsCreator(PrinterStatusDiff diff) {
            m_diff = diff;
        }

        public NotifyContentsCreator(PrinterStatusDiff diff, List<ObjectTester> tests, ICollection<ColorantDto> colors) {
            m_diff = diff;
            m_tests = tests;
            m_colors = colors;
        }

        /// <summary>
        /// Flags that control which identifiers appear, and the code treats a missing key
        /// differently from a false value. includeSerial, includeMac and includeIp are shown when
        /// absent, includeHost is hidden when absent, and merely having an includeIp key turns GDPR
        /// mode off.
        /// </summary>
        public IDictionary<string, bool> Options { get; set; } = new Dictionary<string, bool>();

        /// <summary>
        ///     件名を作成する
        /// </summary>
        /// <param name="template">件名テンプレート</param>
        /// <param name="lang">言語</param>
        /// <returns>件名</returns>
        public string CreateSubject(string template, string lang) {
            // Runs first so X is set; the placeholder values substituted below are raw printer
            // properties and are not localized.
            SetupLanguage(lang);

            // A null or empty template is replaced by a default prefixed with the configured
            // product name, or with the fixed fallback name when the config returns null.
            if (string.IsNullOrEmpty(template)) {
                // RENRILIO_iW-3241
                string productName = new JsonConfigProvider().GetConfig("productName") ?? "Enterprise Management Console";

                // In GDPR mode without an includeIp key, the default comes from GetDefualtSubject,
                // which then yields the hostname form; includeHost and includeSerial are ignored
                // on this path.
                if (Flagger.IsEnabled(FlagGdpr) && !Options.ContainsKey("includeIp")) {
                    template = productName +": "+ GetDefualtSubject();
                }
                else {
                    // Checks run in priority order, so with includeIp false, includeHost true and
                    // includeSerial true, the part after the product name becomes
                    // "$DEVICENAME($HOSTNAME)".
                    if (Options.TryGetValue("includeIp", out bool addIp) && addIp) {
                        template = productName +": $DEVICENAME($IPADDRESS)";
                    }
                    else if (Options.TryGetValue("includeHost", out bool addHost) && addHost) {
                        template = productName +": $DEVICENAME($HOSTNAME)";
                    }
                    else if (Options.TryGetValue("includeSerial", out bool addSerial) && addSerial) {
                        template = productName +": $DEVICENAME($SERIALNUMBER)";
                    }
                    else {
                        template = productName +": $DEVICENAME";
                    }
                }
            }

            // Each placeholder found in the template is replaced by its mapped printer value. For
            // "Console: $DEVICENAME($SERIALNUMBER)" with device name "P1" and serial "S9", the
            // result is "Console: P1(S9)". A null mapped value removes the placeholder, since
            // String.Replace treats a null replacement as empty.
            return subjectTemplateMap.Aggregate(template, (working, keyValuePair) => working.Contains(keyValuePair.Key) ? working.Replace(keyValuePair.Key, keyValuePair.Value(m_diff)) : working);
        }

        /// <summary>
        /// Public and static so other code can get the same default; it reads the flag again on
        /// each call.
        /// </summary>
        public static string GetDefualtSubject() {
            if(!Flagger.IsEnabled(FlagGdpr)) {
                return "$DEVICENAME($IPADDRESS)";
            }
            else {
                return "$DEVICENAME($HOSTNAME)";
            }
        }

        /// <summary>
        /// X tries the "printer" resource catalog first. When that lookup returns the key itself, X
        /// treats the key as not found and tries "base".
        /// </summary>
        private void SetupLanguage(string lang) {
            this.X = key => {
                var text = L10N.X("printer", key, lang);
                return (text == key) ? L10N.X("base", key, lang) : text;
            };
            // If the separator resource is ":", SEPARATER becomes ": " and a line reads "label:
            // value".
            this.SEPARATER = this.X("notify.separater") + " ";
        }

        /// <summary>
        ///     メッセージを作成する
        /// </summary>
        /// <param name="template">メッセージテンプレート</param>
        /// <param name="lang">言語</param>
        /// <returns>通知メッセージ</returns>
        public string CreateMessage(string template, string lang) {
            SetupLanguage(lang);

            StringBuilder msg = new StringBuilder();

            // The digest explains why the notification fired, and it is produced only when testers
            // were supplied.
            if (m_tests != null && m_tests.Any()) {
                msg.Append(GetDigest());
            }

            msg.Append(GetDeviceInfo(m_diff.Printer));
            msg.Append(GetDeviceStatus());
            msg.Append(GetInputStatus());
            msg.Append(GetSupplyStatus());
            msg.Append(GetFinSupplyStatus());
            // The detail link section always ends with a blank line, even when no link is
            // produced.
            msg.Append(GetDeviceStatusDetailUri());

            // The caller's template is appended as is after the generated sections; no placeholder
            // substitution happens here.
            msg.Append(template);

            return msg.ToString();
        }

        /// <summary>
        /// Trigger lines come in this order: status change, alert code/severity/training changes,
        /// supply thresholds, paper level, then finisher supplies. One blank line separates the
        /// digest from the device info. Each step appends nothing when its testers are absent.
        /// </summary>
        private string GetDigest() {
            StringBuilder msg = new StringBuilder();

            AppendStatusTrigger(msg);
            AppendErrorTrigger(msg);
            AppendSupplyTrigger(msg);
            AppendInputTrigger(msg);
            AppendFinSupplyTrigger(msg);

            msg.AppendLine();
            return msg.ToString();
        }

        /// <summary>
        ///     プリンター情報を取得する
        /// </summary>
        /// <param name="printer">プリンター</param>
        /// <returns>プリンター情報</returns>
        private string GetDeviceInfo(Printer printer) {
            // True only when the flag is on and Options has no includeIp key at all. An includeIp
            // of false still turns GDPR mode off, but the option itself then hides the IP.
            var gdprFlag = Flagger.IsEnabled(FlagGdpr) && !Options.ContainsKey("includeIp");
            StringBuilder msg = new StringBuilder();

            msg.AppendLine(this.X("notification-mail.info.device"));
            msg.AppendLine(this.X("device.deviceName") + SEPARATER + printer.DeviceName);
            msg.AppendLine(this.X("device.productName") + SEPARATER + printer.ProductName);
            // The serial is shown unless includeSerial is explicitly false.
            if (!Options.TryGetValue("includeSerial", out bool serial) || serial) {
                msg.AppendLine(this.X("device.serialNumber") + SEPARATER + printer.SerialNumber);
            }
            msg.AppendLine(this.X("device.location") + SEPARATER + printer.Location);
            if (!gdprFlag && (!Options.TryGetValue("includeIp", out bool ip) || ip)) {
                // The IPv4 address is used when present; if both addresses are null, the value
                // part is empty.
                msg.AppendLine(this.X("notification-mail.info.device.ip") + SEPARATER + (printer.IPv4Address ?? printer.IPv6Address));
            }
            if (!gdprFlag && (!Options.TryGetValue("includeMac", out bool mac) || mac)) {
                msg.AppendLine(this.X("device.macAddress") + SEPARATER + printer.PhysicalAddress);
            }
            // The hostname replaces IP and MAC in GDPR mode; otherwise it appears only when
            // includeHost is explicitly true.
            if (gdprFlag || (Options.TryGetValue("includeHost", out bool host) && host)) {
                msg.AppendLine(this.X("device.hostname") + SEPARATER + printer.Hostname);
            }
            msg.AppendLine();

            return msg.ToString();
        }

        /// <summary>
        ///     ステータスを取得する
        /// </summary>
        /// <returns>ステータス</returns>
        private string GetDeviceStatus() {
            var msg = new StringBuilder();

            // The status is localized through the "status." key prefix plus the status value's
            // text, and a blank line follows it.
            msg.AppendLine(this.X("notification-rules-edit.notify.status") + ": " + this.X("status." + m_diff.Status)).AppendLine();

            // Ups and Downs hold alert DTOs directly, while each Flats entry wraps the current
            // alert in NewAlert, hence the different projection.
            var sbNewAlert = GetDeviceAlertInfo("notification-mail.info.alert.new", m_diff.Ups.Select(dto => new Alert(dto)).ToList());
            var sbResolvedAlert = GetDeviceAlertInfo("notification-mail.info.alert.resolved", m_diff.Downs.Select(dto => new Alert(dto)).ToList());
            var sbContinuingAlert = GetDeviceAlertInfo("notification-mail.info.alert.continuing", m_diff.Flats.Select(dto => new Alert(dto.NewAlert)).ToList());

            // With no new, resolved or continuing alerts, the alert header is left out and the
            // section ends after the status line.
            if (string.IsNullOrEmpty(sbNewAlert) && string.IsNullOrEmpty(sbResolvedAlert) && string.IsNullOrEmpty(sbContinuingAlert)) {
                return msg.ToString();
            }

            msg.AppendLine(this.X("notification-mail.info.alert"));

            if (!string.IsNullOrEmpty(sbNewAlert)) {
                msg.AppendLine(sbNewAlert);
            }

            if (!string.IsNullOrEmpty(sbResolvedAlert)) {
                msg.AppendLine(sbResolvedAlert);
            }

            if (!string.IsNullOrEmpty(sbContinuingAlert)) {
                msg.AppendLine(sbContinuingAlert);
            }

            msg.AppendLine();

            return msg.ToString();
        }

        /// <summary>
        ///     給紙ステータスを取得する
        /// </summary>
        /// <returns>給紙ステータス</returns>
        private string GetInputStatus() {
            var msg = new StringBuilder();

            msg.AppendLine(this.X("notification-mail.info.input"));
            // The header is written even when there are no inputs; GetDeviceInputInfo then returns
            // an empty string and only blank lines follow.
            msg.AppendLine(GetDeviceInputInfo(m_diff.NewStatus.Inputs.Select(input => new Input(input)).ToList()));
            msg.AppendLine();

            return msg.ToString();
        }

        /// <summary>
        ///     サプライステータスを取得する
        /// </summary>
        /// <returns>サプライステータス</returns>
        private string GetSupplyStatus() {
            var msg = new StringBuilder();

            msg.AppendLine(this.X("notification-mail.info.supply"));
            msg.AppendLine(GetDeviceSupplyInfo(m_diff.NewStatus.Supplies.Select(supply => new MarkerSupplies(supply, m_colors)).ToList()));
            msg.AppendLine();

            return msg.ToString();
        }

        /// <summary>
        /// フィニッシャーサプライステータスを取得する
        /// </summary>
        /// <returns>サプライステータス</returns>
        private string GetFinSupplyStatus() {
            // Unlike inputs and supplies, the finisher section is dropped entirely when there are
            // no finisher supplies.
            if (!m_diff.NewStatus.FinSupplies.Any()) {
                return "";
            }
            var msg = new StringBuilder();
            msg.AppendLine(this.X("notification-mail.info.finsupply"));
            msg.AppendLine(GetDeviceFinSupplyInfo(m_diff.NewStatus.FinSupplies.Select(supply => new FinisherSupply(supply)).ToList()));
            msg.AppendLine();

            return msg.ToString();
        }

        /// <summary>
        ///     Append supply trigger to the message
        /// </summary>
        /// <param name="msg">message</param>
        private void AppendSupplyTrigger(StringBuilder msg) {
            // Collection testers from all rules are pooled, so matches from several rules each add
            // their own lines.
            var collectionTesters = new List<CollectionTester>();
            m_tests.ForEach(t => {
                collectionTesters.AddRange(t.CollectionTesters);
            });
            // Each matching collection contributes one ValueTester array; each of the four calls
            // below keeps only the arrays whose supply type matches its item.
            var suppliesTesters = collectionTesters.Where(c => c.Name == "Supplies")?.Select(c => c.Testers);
            AppendSupplySubffix(suppliesTesters, msg, "TonerLevel", "notification-rules-edit.notify.toner-level");
            AppendSupplySubffix(suppliesTesters, msg, "Opc", "notification-rules-edit.notify.opc");
            AppendSupplySubffix(suppliesTesters, msg, "Developer", "notification-rules-edit.notify.developer");
            AppendSupplySubffix(suppliesTesters, msg, "WasteToner", "notification-rules-edit.notify.waste-toner");
        }



        /// <summary>
        ///     Append finisher trigger to the message
        /// </summary>
        /// <param name="msg">message</param>
        private void AppendFinSupplyTrigger(StringBuilder msg) {
            var collectionTesters = new List<CollectionTester>();
            m_tests.ForEach(t => {
                collectionTesters.AddRange(t.CollectionTesters);
            });
            var finSupplyTesters = collectionTesters.Where(c => c.Name == "FinSupplies")?.Select(c => c.Testers);
            // Finisher supplies go through the same supply-type filter, with "FinSupplies" as the
            // condition item and the staples wording as the label.
            AppendSupplySubffix(finSupplyTesters, msg, "FinSupplies", "notification-rules-edit.notify.staples");
        }

        /// <summary>
        ///     Append Input trigger to the message
        /// </summary>
        /// <param name="msg">message</param>
        private void AppendInputTrigger(StringBuilder msg) {
            var collectionTesters = new List<CollectionTester>();
            m_tests.ForEach(t => {
                collectionTesters.AddRange(t.CollectionTesters);
            });
            var inputTesters = collectionTesters.Where(c => c.Name == "Inputs")?.Select(c => c.Testers);
            AppendPaperRemaining(inputTesters, msg, "notification-rules-edit.notify.paper-remaining");
        }

        private void AppendPaperRemaining(IEnumerable<ValueTester[]> inputs, StringBuilder msg, string sourceKey) {
            if (inputs == null || !inputs.Any()) {
                return;
            }
            // Only the first input tester array is used. It is read in RECOVER mode against
            // "PrevInput.Percent", so the operator wording is the opposite of the rule's.
            AppendSubffixForPrevCondition(inputs.FirstOrDefault(), msg, "PrevInput.Percent", sourceKey);
        }



        /// <summary>
        ///     Append status trigger to the message
        /// </summary>
        /// <param name="msg">message</param>
        private void AppendStatusTrigger(StringBuilder msg) {
            // A status change is a plain value tester on the rule rather than a collection tester,
            // so it is found by name across all rules.
            var hasStatusChange = m_tests.Any(
                t => t.ValueTesters != null && t.ValueTesters.Any(
                    vt => vt.Name == "NewStatus.Status"));

            if (hasStatusChange) {
                msg.AppendLine(this.X("notification-mail.status.changed"));
            }
        }

        /// <summary>
        ///     Append error trigger to the message
        /// </summary>
        /// <param name="msg">message</param>
        private void AppendErrorTrigger(StringBuilder msg) {
            var collectionTesters = new List<CollectionTester>();
            m_tests.ForEach(t => {
                collectionTesters.AddRange(t.CollectionTesters);
            });
            // The Ups, Downs and Flats collections hold the testers for new, resolved and
            // continuing alerts; each group is flattened before it is checked.
            var upsTesters = collectionTesters.Where(c => c.Name == "Ups")?.Select(c => c.Testers);
            var downsTesters = collectionTesters.Where(c => c.Name == "Downs")?.Select(c => c.Testers);
            var flatsTesters = collectionTesters.Where(c => c.Name == "Flats")?.Select(c => c.Testers);

            AppendErrorTrigger(ConvertToValueTesters(upsTesters), msg, "notification-mail.alert.occured");
            AppendErrorTrigger(ConvertToValueTesters(downsTesters), msg, "notification-mail.alert.resolved");
            AppendContinuingErrorTrigger(ConvertToValueTesters(flatsTesters), msg);
        }

        private List<ValueTester> ConvertToValueTesters(IEnumerable<ValueTester[]> valueTesters) {
            var result = new List<ValueTester>();
            if (valueTesters == null || !valueTesters.Any()) {
                return result;
            }
            valueTesters.ToList().ForEach(v => { result.AddRange(v.ToList()); });
            return result;
        }

        /// <summary>
        /// Emits one line for each alert field tested, using sourceKey as a format whose {0}
        /// receives the field label; a group testing both PrtAlertCode and PrtAlertSeverityLevel
        /// yields two lines.
        /// </summary>
        private void AppendErrorTrigger(List<ValueTester> testers, StringBuilder msg, string sourceKey) {
            if (testers == null || !testers.Any()) {
                return;
            }

            if (testers.FirstOrDefault(t => t.Name == "PrtAlertCode") != null) {
                msg.AppendLine(string.Format(this.X(sourceKey), this.X("notification-rules-edit.notify.alert-code")));
            }

            if (testers.FirstOrDefault(t => t.Name == "PrtAlertSeverityLevel") != null) {
                msg.AppendLine(string.Format(this.X(sourceKey), this.X("notification-rules-edit.notify.severity-level")));
            }

            if (testers.FirstOrDefault(t => t.Name == "PrtAlertTrainingLevel") != null) {
                msg.AppendLine(string.Format(this.X(sourceKey), this.X("notification-rules-edit.notify.training-level")));
            }
        }

        private void AppendContinuingErrorTrigger(List<ValueTester> testers, StringBuilder msg) {
            if (testers == null || !testers.Any()) {
                return;
            }
            // This is empty when no tester has that name or the tester has no values; the lines
            // below then show a blank duration.
            var durationMinutes = GetTargetValue(testers.ToArray(), "NewAlert.DurationMinutes");

            // The tester names come from ConditionItem; each matched field adds one continuation
            // line, with the field label as {0} and the duration as {1}.
            if (testers.FirstOrDefault(t => t.Name == ConditionItem.GetContinuationTestName("AlertCode")) != null) {
                msg.AppendLine(string.Format(this.X("notification-mail.alert.continuation"), this.X("alert.PrtAlertCode"), durationMinutes));
            }

            if (testers.FirstOrDefault(t => t.Name == ConditionItem.GetContinuationTestName("SeverityLevel")) != null) {
                msg.AppendLine(string.Format(this.X("notification-mail.alert.continuation"), this.X("alert.PrtAlertSeverityLevel"), durationMinutes));
            }

            if (testers.FirstOrDefault(t => t.Name == ConditionItem.GetContinuationTestName("TrainingLevel")) != null) {
                msg.AppendLine(string.Format(this.X("notification-mail.alert.continuation"), this.X("alert.PrtAlertTrainingLevel"), durationMinutes));
            }
        }

        private void AppendSupplySubffix(IEnumerable<ValueTester[]> testers, StringBuilder msg, string conditionItem, string sourceKey) {
            if (testers == null || !testers.Any()) {
                return;
            }
            // Keeps only arrays containing a supply-type tester whose values equal those
            // ConditionItem gives for this item, then reports the threshold tester named by
            // ConditionItem.GetTesterPropertName.
            var targetSupplyTesters = testers.Where(s => IsTargetValueTest(s, conditionItem));
            if (targetSupplyTesters.Any()) {
                targetSupplyTesters.ToList().ForEach(t => AppendSubffixForNewCondition(t, msg, ConditionItem.GetTesterPropertName(conditionItem), sourceKey));
            }
        }

        private void AppendSubffixForNewCondition(ValueTester[] tester, StringBuilder msg, string conditionItem, string sourceKey) {
            AppendSubffixForCondition(tester, msg, conditionItem, sourceKey, NewOrRecover.NEW);
        }

        private void AppendSubffixForPrevCondition(ValueTester[] tester, StringBuilder msg, string conditionItem, string sourceKey) {
            AppendSubffixForCondition(tester, msg, conditionItem, sourceKey, NewOrRecover.RECOVER);
        }

        /// <summary>
        /// Formats one threshold line, where {0} is the localized sourceKey and {1} is the tester's
        /// first value, or empty when it has none. NEW keeps the rule's wording, while RECOVER
        /// switches to the complementary key: greaterthan pairs with lessthanorequal, and
        /// greaterthanorequal pairs with less. A LESS_EQUAL tester with value "10" gives the "less"
        /// text in NEW mode and the "greaterthanorequal" text in RECOVER mode. A missing target
        /// tester or any other operator adds nothing.
        /// </summary>
        private void AppendSubffixForCondition(ValueTester[] tester, StringBuilder msg, string conditionItem, string sourceKey, NewOrRecover newOrRecover) {
            if (tester == null) {
                return;
            }
            ValueTester target = GetTarget(tester, conditionItem);
            bool isNew = newOrRecover == NewOrRecover.NEW;
            if (target != null) {
                string value = (target.Values != null && target.Values.Any()) ? target.Values[0] : string.Empty;
                switch (target.Operator) {
                    case ValueTester.Op.GREATER_THAN:
                        msg.AppendLine(string.Format(this.X(isNew ? "notification-mail.alert.greaterthan" : "notification-mail.alert.lessthanorequal"), this.X(sourceKey), value));
                        break;
                    case ValueTester.Op.LESS_THAN:
                        msg.AppendLine(string.Format(this.X(isNew ? "notification-mail.alert.lessthanorequal" : "notification-mail.alert.greaterthan"), this.X(sourceKey), value));
                        break;
                    case ValueTester.Op.GREATER_EQUAL:
                        msg.AppendLine(string.Format(this.X(isNew ? "notification-mail.alert.greaterthanorequal" : "notification-mail.alert.less"), this.X(sourceKey), value));
                        break;
                    case ValueTester.Op.LESS_EQUAL:
                        msg.AppendLine(string.Format(this.X(isNew ? "notification-mail.alert.less" : "notification-mail.alert.greaterthanorequal"), this.X(sourceKey), value));
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        ///     デバイスのアラート情報を取得する
        /// </summary>
        /// <param name="titleKey">タイトルキー</param>
        /// <param name="alerts">アラートリスト</param>
        /// <returns>アラート情報</returns>
        private string GetDeviceAlertInfo(string titleKey, List<Alert> alerts) {
            // Returns an empty string for a null or empty list, so GetDeviceStatus can tell
            // whether the group exists; otherwise it returns the localized title line followed by
            // one line per alert.
            return alerts == null || !alerts.Any() ? string.Empty : new StringBuilder().AppendLine(this.X(titleKey)).Append(alerts.Aggregate(new StringBuilder(), (working, arg) => working.Append(ToMessage(arg)))).ToString();
        }

        /// <summary>
        ///     デバイスの給紙情報を取得する
        /// </summary>
        /// <param name="inputs">給紙ステータスリスト</param>
        /// <returns>給紙情報</returns>
        private string GetDeviceInputInfo(List<Input> inputs) {
            // Unlike the alert groups, no title is added here; the caller writes the section
            // header.
            return inputs == null || !inputs.Any() ? string.Empty : new StringBuilder().Append(inputs.Aggregate(new StringBuilder(), (working, arg) => working.Append(ToMessage(arg)))).ToString();
        }

        /// <summary>
        ///     デバイスのサプライ情報を取得する
        /// </summary>
        /// <param name="supplies">サプライステータスリスト</param>
        /// <returns>サプライ情報</returns>
        private string GetDeviceSupplyInfo(List<MarkerSupplies> supplies) {
            return supplies == null || !supplies.Any() ? string.Empty : new StringBuilder().Append(supplies.Aggregate(new StringBuilder(), (working, arg) => working.Append(ToMessage(arg)))).ToString();
        }

        /// <summary>
        ///     デバイスのフィニッシャーサプライ情報を取得する
        /// </summary>
        /// <param name="supplies">サプライステータスリスト</param>
        /// <returns>サプライ情報</returns>
        private string GetDeviceFinSupplyInfo(List<FinisherSupply> supplies) {
            return supplies == null || !supplies.Any() ? string.Empty : new StringBuilder().Append(supplies.Aggregate(new StringBuilder(), (working, arg) => working.Append(ToMessage(arg)))).ToString();
        }

        /// <summary>
        /// Any failure, such as no tester with that name or a null or empty Values, yields an empty
        /// string instead of an exception.
        /// </summary>
        private string GetTargetValue(ValueTester[] tester, string targetName) {
            try {
                return tester.FirstOrDefault(v => v.Name == targetName).Values[0];
            }
            catch {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns null when no tester matches; an exception during the search also yields null.
        /// </summary>
        private ValueTester GetTarget(ValueTester[] tester, string targetName) {
            try {
                return tester.FirstOrDefault(v => v.Name == targetName);
            }
            catch {
                return null;
            }
        }

        private enum NewOrRecover {
            NEW,
            RECOVER
        }

        /// <summary>
        /// Values are compared in order, element by element, with the values ConditionItem returns
        /// for targetName.
        /// </summary>
        private bool IsTargetValueTest(ValueTester[] tester, string targetName) {
            return tester?.FirstOrDefault(v => v.Name == "NewSupplies.PrtMarkerSuppliesType" && v.Values.SequenceEqual(ConditionItem.GetTesterValues(targetName))) != null;
        }
        
        private string GetDeviceStatusDetailUri() {
            var msg = new StringBuilder();
            // No separator is inserted between baseurl and "device", so baseurl needs its own
            // trailing slash for the path to join; the printer's DeviceId fills the path segment.
            var uri = string.IsNullOrWhiteSpace(baseurl) ? string.Empty : string.Format("{0}device/detail/printer/{1}/last", baseurl, m_diff.Printer.DeviceId);
            msg.AppendLine(uri);
            msg.AppendLine();
            return msg.ToString();
        }

        /// <summary>
        ///     Alert情報のメッセージを取得する
        /// </summary>
        /// <param name="alert">Alert情報</param>
        /// <returns>メッセージ</returns>
        private string ToMessage(Alert alert) {
            var msg = new StringBuilder();

            // The code line becomes label, separator and localized code, while the severity is
            // only the localized level.
            var keyResKey = "alert.PrtAlertCode";
            var keyPrefix = "prtAlertCode.";
            var keyMessage = EnumToMessageLine<Alert.PrtAlertCodeTC>(keyResKey, keyPrefix, alert.PrtAlertCode);

            var levelKeyPrefix = "prtAlertSeverityLevel.";
            var severityMessage = EnumToMessage<Alert.PrtAlertSeverityLevelTC>(levelKeyPrefix, alert.PrtAlertSeverityLevel);
            // lineinfo receives the code line as {0}, the severity as {1} and the alert
            // description as {2}.
            msg.AppendLine(string.Format(this.X("notification-mail.info.alert.lineinfo"), keyMessage, severityMessage, alert.PrtAlertDescription));

            return msg.ToString();
        }

        /// <summary>
        ///     Input情報のメッセージを取得する
        /// </summary>
        /// <param name="input">Input情報</param>
        /// <returns>メッセージ</returns>
        private string ToMessage(Input input) {
            var msg = new StringBuilder();

            var inputName = input.PrtInputName;
            var inputMedia = input.PrtInputMedia;
            var percent = GetInputPercentInfo(input.PrtInputCurrentLevel, input.PrtInputMaxCapacity);
            var prtInputCurrentLevel = input.PrtInputCurrentLevel;
            var prtInputMaxCapacity = input.PrtInputMaxCapacity;
            // The capacity unit is localized from its value's text under the
            // "prtInputCapacityUnit." prefix. The line template's arguments are name, media,
            // percent, current level, max capacity and unit, in that order.
            var prtInputCapacityUnit = this.X("prtInputCapacityUnit." + input.PrtInputCapacityUnit);
            msg.AppendLine(string.Format(this.X("notification-mail.info.input.line"), inputName, inputMedia, percent, prtInputCurrentLevel, prtInputMaxCapacity, prtInputCapacityUnit));

            return msg.ToString();
        }

        /// <summary>
        ///     MarkerSupplies情報のメッセージを取得する
        /// </summary>
        /// <param name="supplies">MarkerSupplies情報</param>
        /// <returns>メッセージ</returns>
        private string ToMessage(MarkerSupplies supplies) {
            var msg = new StringBuilder();

            var typeMessage = this.X("prtMarkerSuppliesType." + supplies.PrtMarkerSuppliesType);
            var colorMessage = supplies.PrtMarkerSuppliesColorant;
            var percent = GetSuppliesPercentInfo(supplies.PrtMarkerSuppliesLevel, supplies.PrtMarkerSuppliesMaxCapacity);
            var description = supplies.PrtMarkerSuppliesDescription;
            // Supplies without a colorant use a separate template with no color argument, so the
            // argument positions differ between the two formats.
            if (string.IsNullOrEmpty(colorMessage)) {
                msg.AppendLine(string.Format(this.X("notification-mail.info.supply.linewithoutcolor"), typeMessage, percent, description));
            }
            else {
                msg.AppendLine(string.Format(this.X("notification-mail.info.supply.line"), typeMessage, colorMessage, percent, description));
            }

            return msg.ToString();
        }

        /// <summary>
        ///     FinisherSupply情報のメッセージを取得する
        /// </summary>
        /// <param name="supply">FinisherSupply情報</param>
        /// <returns>メッセージ</returns>
        private string ToMessage(FinisherSupply supply) {
            var msg = new StringBuilder();

            // Finisher supply types are localized with the same "prtMarkerSuppliesType." prefix as
            // marker supplies.
            var typeMessage = this.X("prtMarkerSuppliesType." + supply.FinSupplyType.ToString());
            var percent = GetSuppliesPercentInfo(supply.FinSupplyCurrentLevel, supply.FinSupplyMaxCapacity);
            msg.AppendLine(string.Format(this.X("notification-mail.info.finsupply.line"), typeMessage, supply.FinSupplyDescription, percent));

            return msg.ToString();
        }

        /// <summary>
        ///     給紙のパーセンテージを作成する
        /// </summary>
        /// <param name="current">残量</param>
        /// <param name="max">最大量</param>
        /// <returns>パーセンテージ</returns>
        private string GetInputPercentInfo(int current, int max) {
            try {
                // A negative level or a capacity of zero or less cannot give a percentage. The
                // values -1, -2 and -3 each have their own resource key, such as
                // "prtInputCurrentLevel.-2", and every other such case reads as unknown, so
                // current 5 with max 0 gives unknown.
                if (current < 0 || max <= 0) {
                    return current == -1 || current == -2 || current == -3 ? this.X("prtInputCurrentLevel." + current) : this.X("notification-mail.info.unknow");
                }

                // Uses decimal arithmetic rounded to one place: current 37 of max 250 gives 14.8,
                // so "14.8%", and 1 of 3 gives 33.3. Math.Round rounds half to even by default,
                // and the double is printed with the current culture's formatting.
                var percentNum = (double)Math.Round(current * 100m / max, 1);
                return percentNum + "%";
            }
            catch {
                return this.X("notification-mail.info.unknow");
            }
        }

        /// <summary>
        ///     サプライのパーセンテージを作成する
        /// </summary>
        /// <param name="current">残量</param>
        /// <param name="max">最大量</param>
        /// <returns>パーセンテージ</returns>
        private string GetSuppliesPercentInfo(int current, int max) {
            try {
                if (current < 0 || max <= 0) {
                    // Follows the same rules as the input percentage, except that the special
                    // levels use the "prtMarkerSuppliesLevel." key prefix.
                    return current == -1 || current == -2 || current == -3 ? this.X("prtMarkerSuppliesLevel." + current) : this.X("notification-mail.info.unknow");
                }

                var percentNum = (double)Math.Round(current * 100m / max, 1);
                return percentNum + "%";
            }
            catch {
                return this.X("notification-mail.info.unknow");
            }
        }

        /// <summary>
        ///     列挙型を通知メッセージに変更する
        /// </summary>
        /// <typeparam name="T">列挙型</typeparam>
        /// <param name="keyResKey">セパレーターのキーリソース</param>
        /// <param name="valueResKey">キーのキーリソース</param>
        /// <param name="enumvalue">列挙型の引数</param>
        /// <returns>メッセージ</returns>
        private string EnumToMessageLine<T>(string keyResKey, string valueResKey, T enumvalue) {
            // Used for alert codes, so the code line carries its own label, while the severity is
            // rendered alone through EnumToMessage.
            return this.X(keyResKey) + SEPARATER + EnumToMessage(valueResKey, enumvalue);
        }

        /// <summary>
        ///     列挙型を通知メッセージに変更する
        /// </summary>
        /// <typeparam name="T">列挙型</typeparam>
        /// <param name="valueResKey">キーのキーリソース</param>
        /// <param name="enumvalue">列挙型の引数</param>
        /// <returns>メッセージ</returns>
        private string EnumToMessage<T>(string valueResKey, T enumvalue) {
            // Enum.GetName returns null for a value not defined in T, which leaves the bare prefix
            // as the key.
            var valueResKeyKey = valueResKey + Enum.GetName(typeof(T), enumvalue);
            var valueMessage = this.X(valueResKeyKey);
            // A translation equal to its own key is treated as missing, and the notify.unknown
            // format then shows the raw enum value as {0}.
            return valueMessage != valueResKeyKey ? valueMessage : string.Format(this.X("notify.unknown"), enumvalue);
        }
    }
}
