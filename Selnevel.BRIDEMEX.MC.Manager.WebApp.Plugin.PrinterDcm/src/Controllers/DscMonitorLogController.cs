/*
 * Serves monitor log lookups and turns the stored raw diff values into display text.
 * DscMonitorLogWithHiddenCount copies a log and adds, serialized as countHidden and hidden, the
 * diffs whose paths have only empty display names. GetDscMonitorLog loads the log and opens
 * resource databases for the log's spec id and the device's current spec id. It then rewrites each
 * diff's values and path, and splits the diffs into shown and hidden lists. CanViewValues reports
 * whether there is anything that could be decoded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;

using Newtonsoft.Json;

using Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries;
using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.ManagerCore;
using Selnevel.BRIDEMEX.MC.Node.Storage;
using Selnevel.BRIDEMEX.MC.Node.Storage.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.DscMonitor;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.DscMonitor;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.SsDb;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.SsDb.DbModel;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDcm.Controllers
{
    public class DscMonitorLogWithHiddenCount : DscMonitorLog
    {
        [JsonProperty(PropertyName = "countHidden")]
        public int CountHidden { get; set; }

        [JsonProperty(PropertyName = "hidden")]
        public DscMonitorDiff[] hidden { get; set; }

        public DscMonitorLogWithHiddenCount() { }
        /// <summary>
        /// The constructor copies the log's fields and starts CountHidden at 0; hidden stays null
        /// until the controller fills it.
        /// </summary>
        public DscMonitorLogWithHiddenCount(DscMonitorLog log)
        {
            DcmId = log.DcmId;
            DeviceId = log.DeviceId;
            DeviceSpecId = log.DeviceSpecId;
            Diffs = log.Diffs;
            Filename = log.Filename;
            LastModified = log.LastModified;
            LoggedAt = log.LoggedAt;
            LogId = log.LogId;
            NumOfDiffs = log.NumOfDiffs;
            Status = log.Status;
            CountHidden = 0;
        }
    }

    /// <summary>
    /// Controller class for DscMonitorLog WEBAPIs
    /// </summary>
    [McWebApiHandleError]
    [RoutePrefix("api/v1/plugin/dcm/dscmonitorlog")]
    public class DscMonitorLogController : ApiController
    {
        /// <summary>
        /// This is a API for getting one DscMonitorLog according to guID.
        /// </summary>
        /// <param name="id">id of the Dsc Monitor log</param>
        /// <returns>Dsc Monitor log</returns>
        [Authorize(Roles = "Admin, Manager, User, API")]
        [Route("{id}")]
        [HttpGet]
        public DscMonitorLog GetDscMonitorLog(Guid id)
        {
            DscMonitorLogWithHiddenCount result = null;
            var lang = NetUtils.GetUserLang(Request);
            int hiddenCount = 0;

            // The provider is released before any resource database work, so everything after this
            // point uses only the copied log.
            using (var p = new PrinterDcmProvider())
            {
                var log = p.GetDscMonitorLog(id);
                if (log != null)
                {
                    result = new DscMonitorLogWithHiddenCount(log);
                }
            }

            if (result != null)
            {
                IDictionary<string, ValueWithKeyPath> values = new Dictionary<string, ValueWithKeyPath>();
                SsdbProvider ssdb = null;
                SsdbProvider.SsdbDbAccessorWrapper ssdbWrapper = null;
                SsdbProvider ssdbDevice = null;
                SsdbProvider.SsdbDbAccessorWrapper ssdbDeviceWrapper = null;
                // When FIPS mode is on and the resource databases aren't allowed in it, none are
                // opened and values stays empty: raw diffs keep their stored text, paths are
                // unchanged, nothing is hidden, and non-raw diffs still show "[n/a]".
                if (!Fips.IsInFipsMode() || SsdbProvider.IsFipsEnabledDsc())
                {
                    ssdb = new SsdbProvider(result.DeviceSpecId);
                    if (!ssdb.IsValid)
                    {
                        ssdb = new SsdbProvider("b1c3fd9b-f373-4ffd-853c-9c115291e006-0100");
                    }

                    values = ssdb.GetValues(lang);
                    ssdbWrapper = new SsdbProvider.SsdbDbAccessorWrapper(ssdb);

                    // Expected values are decoded with the log's spec and actual values with the
                    // device's current spec when one is known; either falls back to a fixed spec
                    // id when its database isn't valid.
                    var deviceSpecId = DcmAbility.GetSpecId(result.DeviceId);
                    if (!string.IsNullOrEmpty(deviceSpecId))
                    {
                        ssdbDevice = new SsdbProvider(deviceSpecId);
                        if (!ssdbDevice.IsValid)
                        {
                            ssdbDevice = new SsdbProvider("b1c3fd9b-f373-4ffd-853c-9c115291e006-0100");
                        }

                        ssdbDeviceWrapper = new SsdbProvider.SsdbDbAccessorWrapper(ssdbDevice);
                    }
                }

                var newDiffs = new List<DscMonitorDiff>();
                var hiddenDiffs = new List<DscMonitorDiff>();
                try
                {
                    foreach (DscMonitorDiff diff in result.Diffs)
                    {
                        if (DscMonitorTaskConfiger.IgnoreXmlPathes.Contains(diff.Path))
                        {
                            continue;
                        }

                        // Values equal to "*****" are left untouched by both branches.
                        if (values.Any() && diff.IsRawData && ssdb.IsValid && diff.Expected != "*****" && diff.Actual != "*****")
                        {
                            diff.Expected = ssdbWrapper.GetValueString(diff.Path, diff.Expected, lang) ?? string.Empty;
                            string actual = (ssdbDeviceWrapper ?? ssdbWrapper).GetValueString(diff.Path, diff.Actual, lang) ?? string.Empty;
                            // When decoding gives back the raw text unchanged and that text starts
                            // with X', the actual value is shown as "[n/a]".
                            if (diff.Actual == actual && diff.Actual.StartsWith("X'"))
                            {
                                actual = "[n/a]";
                            }
                            diff.Actual = actual;
                        }
                        else if (!diff.IsRawData && diff.Expected != "*****" && diff.Actual != "*****")
                        {
                            diff.Expected = "[n/a]";
                            diff.Actual = "[n/a]";
                        }
                        ValueWithKeyPath ssv;
                        // Paths not found in values keep their raw path and stay visible. A known
                        // path whose display names are all empty is moved, with its already
                        // rewritten values, into the hidden list.
                        if (values.Any() && values.TryGetValue(diff.Path, out ssv))
                        {
                            if (ssv.PathNames.Any(n => !string.IsNullOrEmpty(n)))
                            {
                                diff.Path = string.Join(" : ", ssv.PathNames).Replace("-\\n", string.Empty).Replace("\\n", " ");
                            }
                            else
                            {
                                hiddenDiffs.Add(new DscMonitorDiff { Path = diff.Path, IsRawData = diff.IsRawData, Expected = diff.Expected, Actual = diff.Actual });
                                hiddenCount++;
                                continue;
                            }
                        }
                        newDiffs.Add(diff);
                    }
                }
                finally
                {
                    // The wrappers are disposed in finally, so they are released even if decoding
                    // throws partway through the loop.
                    ssdbWrapper?.Dispose();
                    ssdbDeviceWrapper?.Dispose();
                }

                result.Diffs = newDiffs;
                result.hidden = hiddenDiffs.ToArray();
                result.CountHidden = hiddenCount;
            }

            // The result is null when no log matched the id.
            return result;
        }

        /// <summary>
        /// Check if dsc monitoring log's diff values are viewable
        /// </summary>
        /// <param name="id">id of dsc monitoring log</param>
        /// <returns></returns>
        [Authorize(Roles = "Admin, Manager, User, API")]
        [Route("{id}/view")]
        [HttpGet]
        public bool CanViewValues(Guid id)
        {
            // The result is false when the resource database is absent or the log doesn't exist;
            // it is true only when at least one diff holds raw data.
            if (!SsdbProvider.ResourceDbExists())
            {
                return false;
            }

            using (var p = new PrinterDcmProvider())
            {
                var log = p.GetDscMonitorLog(id);
                return log != null && log.Diffs.Any(l => l.IsRawData);
            }
        }
    }
}
