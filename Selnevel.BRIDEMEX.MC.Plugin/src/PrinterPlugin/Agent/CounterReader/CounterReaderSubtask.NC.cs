/*
 * Reads a printer's page counters for one subtask and returns them as a subtask result. Go
 * deserializes the device from the subtask and stores it, its address and the task's comm settings
 * in fields that every later method reads. CreateCounterDto then checks the device's MAC over SNMP
 * before reading anything. When the manufacturer is "selnevel" it first tries CPCA service-mode
 * counters and maps them through a static RPN formula set. If that yields nothing, it uses SNMP
 * vendor strategies and, last, a single life count. With the "simulation" flag on, static canned
 * values replace all device traffic.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

using NLog;
using Newtonsoft.Json;

using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Agent.Router;
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.Commons.Flagger;
using Selnevel.BRIDEMEX.MC.Commons.Calc;
using Selnevel.BRIDEMEX.MC.Commons.DateTimeUtils;
using static Selnevel.BRIDEMEX.MC.Agent.Task.TaskController;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Agent.CounterReader.Snmp;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Agent.StatusMonitor;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons;
using Selnevel.PelneNex.Protocol.Snmp.Smop;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;
using Selnevel.PelneNex.Protocol.Cpca.Operation;
using Device = Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp.Device;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Agent.CounterReader
{
    /// <summary>
    /// Holds per-run state in instance fields, so Go must run first: it sets _device and _addr, and
    /// (outside simulation) _commSettings, which the private helpers read without null checks.
    /// </summary>
    public class PrinterCounterReaderSubtask : SubtaskBase
    {
        private static Logger s_logger = LogManager.GetCurrentClassLogger();
        private DeviceDTO _device;
        private IPAddress _addr;
        private CommSettingsDTO _commSettings;

        /// <summary>
        /// Shared static formula set turning service-mode values, keyed "S" plus the numeric ID,
        /// into counters C00 to C36 and C39. Each line is a postfix expression: C06, for example,
        /// adds the values referenced as S122 and S123.
        /// </summary>
        private static RpnCalculator ServiceModeToCounterCalculator = new RpnCalculator(
@"C00=[S101]
C01=[[S104]] [[S113]] [[S123]] + ??
C02=[S103]
C03=[[S108]] [[S112]] [[S113]] + ??
C04=[S113]
C05=[S112]
C06=[[S122]] [[S123]] +
C07=[S123]
C08=[S122]
C09=[S114]
C10=[S301]
C11=[S304]
C12=[S303]
C13=[S313]
C14=[[S320]] [[S301]] [[S324]] - ??
C15=[S319]
C16=[[S324]] [[S322]] [[S321]] + ?? 
C17=[S322]
C18=[S321]
C19=[S201] 
C20=[S201] [[S203]] -
C21=[S203]
C22=[S201] [[S232]] -
C23=[S201] [[S203]] - [[S230]] -
C24=[S203] [[S229]] -
C25=[S232]
C26=[S230] [[S232]] [[S229]] - ??
C27=[S229]
C28=[S701]
C29=[S716] [[S712]] +
C30=[S715] [[S711]] +
C31=[S715] [S716] +
C32=[S716]
C33=[S715]
C34=[S711] [S712] +
C35=[S712]
C36=[S711]
C39=[S501]");

        /// <summary>
        /// Canned counter values used only by MakeSimulation. Index i becomes key "C" plus i in two
        /// digits, and null entries produce no key. Indices 37 and 38 are null, so, like the
        /// formula set, the simulation has no C37 or C38.
        /// </summary>
        private static long ? [] RowCounts = new long ? []
        {
            1100557, 1049691, 50866, 195891, 188140, 7751, 904666, 861551, 43115, 409229, 849517, 810523, 38994, 71484, 68011, 3473, 778033, 742512, 35521, 251011, 239139, 11872, 124378, 120100, 4278, 126633, 119039,
            7594, 29, 29, 0, 29, 29, 0, 0, 0, 0, null, null, 249609
        };
        /// <summary>
        /// Canned service-mode values keyed by numeric ID, serialized as ExtraJson in simulation
        /// mode in the same ID-to-value shape the CPCA path serializes.
        /// </summary>
        private static IDictionary<int, int> ExtraCounters = new Dictionary<int, int>()
        {
            {105,904604},{106,947717},{109,203642},{110,2},{111,60},{115,427425},{116,18196},{117,391033},{118,62},{119,64},{120,43113},{121,861491},{124,947781},{125,904666},{126,849546},{127,888540},{128,38994},{129,810552},{130,778033},{131,813554},{132,71513},{133,74986},{134,0},{135,0},{136,3473},{137,68040},{138,333316},{139,348630},{140,15314},{141,318002},{142,0},{143,0},{144,35521},{145,742512},{146,35521},{147,742512},{148,813554},{149,778033},{150,849546},{151,888540},{152,38994},{153,810552},{154,778033},{155,813554},{156,71513},{157,74986},{158,0},{159,0},{160,3473},{161,68040},{162,333316},{163,348630},{164,15314},{165,318002},{166,0},{167,0},{168,35521},{169,742512},{170,35521},{171,742512},{172,813554},{173,778033},{202,262883},{204,239139},{205,251011},{206,262883},{207,11872},{208,239139},{209,251011},{210,262883},{211,11872},{212,239139},{217,126571},{218,134163},{219,62},{220,64},{221,124378},{222,128656},{223,7592},{224,118979},{225,2},{226,60},{227,4278},{228,120100},{231,134227},{233,2047},{234,42416},{235,0},{236,24},{237,835},{238,30591},{245,126571},{246,134163},{247,62},{248,64},{249,124378},{250,128656},{251,7592},{252,118979},{253,2},{254,60},{255,4278},{256,120100},{257,7594},{258,119039},{259,134227},{260,126633},{261,2047},{262,42416},{263,0},{264,24},{265,835},{266,30591},{273,126571},{274,134163},{275,62},{276,64},{277,124378},{278,128656},{279,7592},{280,118979},{281,2},{282,60},{283,4278},{284,120100},{285,7594},{286,119039},{287,134227},{288,126633},{289,2047},{290,42416},{291,0},{292,24},{293,835},{294,30591},{302,888511},{303,38994},{304,810523},{305,849517},{306,888511},{307,38994},{308,810523},{309,778033},{310,813554},{311,0},{312,0},{313,71484},{314,74957},{315,35521},{316,742512},{317,0},{318,0},{319,3473},{320,68011},{323,813554},{325,14023},{326,301070},{327,0},{328,0},{329,1291},{330,16932},{331,849249},{332,888243},{333,38994},{334,810255},{335,778033},{336,813554},{339,71216},{340,74689},{341,35521},{342,742512},{345,3473},{346,67743},{351,14023},{352,301070},{355,1291},{356,16932},{401,43113},{402,861491},{403,7751},{404,188111},{405,203613},{406,195862},{407,43115},{408,861551},{409,947781},{410,904666},{411,50866},{412,1049662},{413,1151394},{414,1100528},{415,2},{416,60},{417,16070},{418,343486},{419,0},{420,24},{421,2126},{422,47523},{502,274511},{503,24902},{504,224707},{505,108834},{506,126133},{507,17299},{508,91535},{509,140775},{510,148378},{511,7603},{512,133172},{601,0},{602,0},{603,0},{604,0},{605,0},{606,0},{607,0},{608,0},{609,0},{610,0},{611,0},{612,0},{613,0},{614,0},{615,0},{616,0},{617,0},{618,0},{619,0},{620,0},{621,0},{622,0},{623,0},{624,0},{625,0},{626,0},{702,29},{703,0},{704,29},{705,0},{706,0},{709,29},{710,29},{721,0},{722,0},{725,0},{726,0},{801,268},{802,268},{803,0},{804,268},{805,0},{806,0},{809,268},{810,268},{811,0},{812,0},{815,0},{816,268},{821,0},{822,0},{825,0},{826,0},{915,85551},{916,39651},{917,85551},{918,39651},{921,1606},{922,458},{929,1606},{930,458},{937,0},{938,0},{939,1},{940,0},{945,83945},{946,39193},{631,0},{632,0},{633,0},{634,0},{635,0},{636,0},{639,0},{640,0},{641,0},{642,0},{645,0},{646,0},{651,0},{652,0},{655,0},{656,0},{959,0},{960,0},{961,243995},{962,105874},{963,138121},{71,37},{72,31},{73,29},{74,30},{81,37},{82,31},{83,29},{84,30},{91,394},{92,347},{93,331},{94,342},{727,0},{728,0},{729,0},{730,0},{731,0},{732,0},{733,0},{734,0},{735,0},{736,0},{737,0},{738,0},{739,0},{740,0},{741,0},{742,0},{743,0},{744,0},{745,0},{746,0},{747,0},{748,0},{749,0},{750,0},{751,0},{752,0},{753,0},{754,0},{755,0},{756,0},{757,0},{758,0},{759,0},{760,0},{761,0},{762,0},{763,0},{764,0},{765,0},{766,0},{767,0},{768,0},{769,0},{770,0},{771,0},{772,0},{773,0},{774,0},{964,0},{965,0},{337,0},{338,0},{343,0},{344,0},{353,0},{354,0}
        };

        public override SubtaskResult Go(Subtask i_subtask)
        {
            // The subtask's Contents is JSON for a DeviceDTO; the address is taken from it before
            // the simulation check so both paths have it.
            _device = JsonConvert.DeserializeObject<DeviceDTO>(i_subtask.Contents);
            _addr = _device.GetAddress();

            if (Flagger.IsEnabled("simulation"))
            {
                // Random.Next excludes the upper bound, so the simulated delay is 200 to 499 ms;
                // seeding from a new GUID keeps concurrent subtasks from sharing a seed.
                System.Threading.Thread.Sleep(new Random(Guid.NewGuid().GetHashCode()).Next(200, 500));
                return
                    new SubtaskResult()
                    {
                        TaskId = i_subtask.TaskId,
                        SubtaskId = i_subtask.SubtaskId,
                        Status = SubtaskResult.StatusCode.Success,
                        Target = i_subtask.Target,
                        Result = MakeSimulation(_device.Timezone)
                    };
            }

            // Comm settings come from the owning task, not the subtask, and supply SNMP timeout
            // and retries for the validation and read steps below.
            this._commSettings = (this.TaskBase as PrinterCounterReaderTask).CommSettings;

            s_logger.Info("device: {0}/{1}", _device.ProductName, _addr);

            DeviceCounterDto dto = CreateCounterDto();

            // A null DTO, from a MAC mismatch, a failed read or a negative counter, is reported as
            // Failed with a null Result.
            return
                new SubtaskResult()
                {
                    TaskId = i_subtask.TaskId,
                    SubtaskId = i_subtask.SubtaskId,
                    Status = (dto == null) ? SubtaskResult.StatusCode.Failed : SubtaskResult.StatusCode.Success,
                    Target = i_subtask.Target,
                    Result = dto
                };
        }

        private DeviceCounterDto CreateCounterDto()
        {
            // Counters are read only after the MAC at the address matches the recorded one, so
            // values from a different device at a reused IP are never attached to this device.
            if (!ValidateMac()) return null;

            IDictionary<string, long> counts = null;
            string extraJson = null;

            // Only the CPCA path fills extraJson; when counts come from SNMP, ExtraJson stays
            // null.
            if (_device.Manufacturer.ToLower() == "selnevel")
            {
                counts = GetCountersByCpca(
                    (this.TaskBase as PrinterCounterReaderTask).ExcludeCounters,
                    out extraJson
                );
            }
            // SNMP is the fallback both for other manufacturers and for a CPCA attempt that
            // returned null.
            if (counts == null) counts = GetCountersBySnmp();

            // A single negative value rejects the whole reading rather than dropping just that
            // counter.
            if (counts == null || counts.Values.Any(c => c < 0)) return null;
            counts = TweakCounters(counts);
            // Milliseconds are cleared here but not in MakeSimulation, whose AtUtc keeps them.
            var dtNow = DateTime.UtcNow.ClearMillisecond();

            return new DeviceCounterDto()
            {
                AtUtc = dtNow,
                AtLocal = TZ.UtcToLocalTime(dtNow, _device.Timezone),
                Counts = counts,
                ExtraJson = extraJson,
                Reducer = "Printer"
            };
        }

        /// <summary>
        /// Returns false in three cases: no MAC read, a different MAC (which also queues a status
        /// refresh), or any exception during the SNMP exchange.
        /// </summary>
        private bool ValidateMac()
        {
            try
            {
                var snmpParams = Device.GetSnmpParameters(
                    _device.DeviceId, DeviceAuthInfoDto.AccessPrivilege.ReadOnly,
                    _commSettings.Timeout, _commSettings.Retries);
                var snmpDevice = new Device(_addr, snmpParams);

                var physicalAddress = snmpDevice.GetMacAddress();
                // A null MAC fails validation without queuing a status-monitor subtask, unlike a
                // mismatch.
                if (physicalAddress == null) return false;
                if (!physicalAddress.Equals(_device.PhysicalAddress))
                {
                    // A mismatch means the address now answers as another device, so the status
                    // monitor is asked to re-check that address.
                    EnqueueStatusMonitorSubtask();
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                s_logger.Info("Error from {0}/{1}: {2}", _addr, _device.DeviceId, ex.Message);
                return false;
            }
        }

        private void EnqueueStatusMonitorSubtask()
        {
            s_logger.Debug("mac address mismatch, retreive status from {0}.", _addr);
            // Finds the running status-monitor task through the router's task list; if none is
            // registered, nothing is queued and the mismatch only shows up as a failed subtask.
            var task = Routing.Instance.FuncCall<ICollection<TaskWithStatus>>("Task", "ListTasks")
                    .Select(t => t.Task).FirstOrDefault(t => t is PrinterStatusMonitorTask);
            if (task != null)
                (task as PrinterStatusMonitorTask).EnqueueSubtask(_addr, false);
        }

        /// <summary>
        /// Mutates and returns the same dictionary. Example: C00=100, C01=80, C02=0 gives C02=20.
        /// Nothing changes if C02 is already nonzero, if C00 equals C01, or if any of the three
        /// keys is missing, as with a life-count-only reading.
        /// </summary>
        private static IDictionary<string, long> TweakCounters(IDictionary<string, long> counts)
        {
            if (counts.ContainsKey("C00") && counts.ContainsKey("C01") && counts.ContainsKey("C02"))
                if (counts["C00"] != counts["C01"] && counts["C02"] == 0)
                    counts["C02"] = counts["C00"] - counts["C01"];
            return counts;
        }

        /// <summary>
        /// サービスモードカウンタを取得する。 (公開目的：テスト)
        /// </summary>
        /// <param name="addr">対象のIPアドレス</param>
        /// <returns>サービスモードカウンタ。取得できなければnull。</returns>
        public static IDictionary<uint, uint> GetServiceModeCounter(
            IPAddress addr,
            int timeout,
            int retries
        )
        {
            // Requests attribute 1088 from object handle 101; the answer may arrive as several
            // responses, which the loop below merges.
            var counters = new CpcaGetListElement()
            {
                AttributeId = 1088,
                ObjectHandle = 101u,
                SeparationSize = 0x1000,
                AttributeMap = CpcaIdTypeMap.AttributeMap
            };
            IList<CpcaAbsOpContinuable> responses;
            try
            {
                responses = counters.GetUdpResponses(CpcaIdTypeMap.OperationMap, addr);
            }
            catch (Exception)
            {
                s_logger.Info("Failed to get counter by cpca. (IP={0})", addr);
                return null;
            }

            var counts = new Dictionary<uint, uint>();
            foreach (var response in responses)
            {
                // Any response whose status is neither 1 nor 29 discards everything gathered so
                // far and returns null.
                if (1 != response.StatusCode && 29 != response.StatusCode)
                {
                    s_logger.Info("Failed to get counter by cpca. (IP={0})", addr);
                    return null;
                }

                // 本来はCpcaAbsOpContinuableに分けるべきClass遺産の名残。
                var value = ((CpcaGetListElement)response).Attribute as CpcaAtt01088_ServiceModeCounter;
                var newones = value.ToDictionary();
                // Responses are merged by concatenation, so each service-mode ID must appear in
                // only one response for ToDictionary to succeed.
                counts = counts.Concat(newones).ToDictionary(x => x.Key, x => x.Value);
            }

            if (IsInvalidCounters(counts))
            {
                s_logger.Info("got invalid counter by cpca. (IP={0})", addr);
                return null;
            }
            s_logger.Info("got counter by cpca. (IP={0})", addr);
            return counts;
        }

        // 101が無い, 101が0, 101>102のとき => true
        private static bool IsInvalidCounters(IDictionary<uint, uint> counters)
        {
            // The ternary binds after the ||, so the 101-versus-102 check and the missing-101
            // check return true directly; otherwise the result is whether 101 is zero. Example:
            // {101:5, 102:3} gives true; {101:7, 102:9} gives false.
            return
                (counters.ContainsKey(101) && counters.ContainsKey(102) && counters[101] > counters[102]) || !counters.ContainsKey(101)
                    ? true : counters[101] == 0;
        }

        // returns counter values
        private IDictionary<string, long> GetCountersByCpca(IEnumerable<int> excludes, out string extraJson)
        {
            // The timeout and retries are passed in, but the CPCA request above uses only the
            // address.
            var counters = GetServiceModeCounter(_addr, _commSettings.Timeout, _commSettings.Retries);
            if (counters != null)
            {
                // Exclusions apply only to the raw values kept in extraJson; the formula
                // calculation below still sees every ID.
                var extra = (from pair in counters
                             where !excludes.Contains((int)pair.Key)
                             select pair).ToDictionary((pair) => pair.Key, (pair) => pair.Value);
                extraJson = JsonConvert.SerializeObject(extra);
            }
            else
                extraJson = null;
            // Keys get an "S" prefix to match the formula references, so ID 101 becomes "S101",
            // which C00=[S101] reads.
            return counters != null
                ? ServiceModeToCounterCalculator.Calculate(
                     counters.ToDictionary(x => "S" + x.Key, x => (long)x.Value) as IDictionary<string, long>
                  )
                : null;
        }

        private IDictionary<string, long> GetCountersBySnmp()
        {
            SnmpParameters snmpParams;
            try
            {
                // Only a timeout is caught here; a DeviceCommunicationException with another
                // reason propagates to the caller.
                snmpParams = Device.GetSnmpParameters(
                    _device.DeviceId, DeviceAuthInfoDto.AccessPrivilege.ReadOnly,
                    _commSettings.Timeout, _commSettings.Retries);
            }
            catch (DeviceCommunicationException ex) when (ex.Reason == DeviceCommunicationException.REASON.Timeout)
            {
                // A timeout while building parameters skips every SNMP attempt, including the life
                // count.
                return null;
            }

            var vendorId = (uint)Device.GetVendorId(_addr, snmpParams);
            // Strategies are chosen by the vendor ID the device reports, not by the stored
            // manufacturer string.
            var strategies = (this.TaskBase as PrinterCounterReaderTask).GetStrategies(vendorId);

            // With no strategy for this vendor, only the life count is read, giving a single C00
            // counter.
            if (!strategies.Any())
                return GetLifeCount(snmpParams);

            s_logger.Debug("read counters by snmp for {0} {1} from {2}",
                _device.Manufacturer, _device.DeviceName, _device.GetAddress());

            // A strategy read that throws or returns no values still falls back to the life count.
            return GetCountersBySnmpReader(snmpParams, strategies) ?? GetLifeCount(snmpParams);
        }

        private IDictionary<string, long> GetCountersBySnmpReader(SnmpParameters i_params, Strategy[] i_strategies)
        {
            IDictionary<string, long> reply = null;
            try
            {
                // Any exception from the strategy reader is logged with its details and turned
                // into null so the caller can fall back.
                reply = SnmpReader.GetData(i_strategies, _addr, i_params);
            }
            catch (Exception ex)
            {
                s_logger.Info(ex, "Failed to get counter by snmp. (IP={0})", _addr);
                return null;
            }

            // An empty reply counts as failure, the same as an exception.
            if (reply.Count > 0)
            {
                s_logger.Info("got counter by snmp. (IP={0})", _device.IPv4Address);
                s_logger.Trace(JsonConvert.SerializeObject(reply));
                return reply;
            }
            s_logger.Info("Failed to get counter by snmp. (IP={0})", _addr);
            return null;
        }

        private IDictionary<string, long> GetLifeCount(SnmpParameters i_params)
        {
            try
            {
                var value = Device.GetLifeCount(_addr, i_params);
                // A negative life count is treated as a read failure and returns null rather than
                // a negative counter.
                if (value < 0)
                {
                    s_logger.Info("Failed to get LifeCount. (IP={0})", _addr);
                    return null;
                }
                // The result holds only C00, which CreateCounterDto accepts as a complete reading.
                var counts = new Dictionary<string, long>();
                counts.Add("C00", value);
                s_logger.Info("got lifecount by snmp. (IP={0})", _addr);
                return counts;
            }
            catch (Exception)
            {
                s_logger.Info("Failed to get LifeCount. (IP={0})", _addr);
                return null;
            }
        }

        // シミュレーションを作成する
        private DeviceCounterDto MakeSimulation(TimeZoneInfo timezone)
        {
            var dtCountAt = DateTime.UtcNow;
            DeviceCounterDto counter = new DeviceCounterDto()
            {
                AtUtc = dtCountAt,
                AtLocal = TZ.UtcToLocalTime(dtCountAt, timezone),
                Reducer = "Printer"
            };
            var dict = new Dictionary<string, long>();
            // Example: index 5 yields key "C05"; indices 37 and 38 are skipped because they hold
            // no value.
            for (int i = 0; i < RowCounts.Length; i++)
            {
                if (RowCounts[i].HasValue)
                {
                    dict.Add("C" + i.ToString("D2"), RowCounts[i].Value);
                }
            }
            counter.Counts = dict;
            // Extra counters are serialized from the static table on every call, so every
            // simulated reading carries identical ExtraJson.
            counter.ExtraJson = JsonConvert.SerializeObject(ExtraCounters);
            return counter;
        }
    }
}
