/*
 * Turns a counter subtask result into a stored device counter reading and passes it on for
 * follow-up processing. Hook parses the JSON result and lets a reducer, chosen by the name in the
 * payload, reduce the raw counts to an array. It stores the reading, then pairs it with the
 * previously stored reading as a CounterUpdate. That pair goes first to the shared observable,
 * whose single subscriber builds daily totals, and then to the same reducer.
 */
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Selnevel.BRIDEMEX.MC.Node
{
    public static class CounterHookerSubcontractor
    {
        private static Logger s_logger = LogManager.GetCurrentClassLogger();
        private static NamedInstanceFactory<CounterReducer> s_reducerFactory
            = new NamedInstanceFactory<CounterReducer>(CounterReducer.CounterReducerPostfix);

        /// <summary>
        /// internal observable object
        /// used for recieve updates & notify all the observers registered.
        /// </summary>
        private static readonly CounterUpdateObservable s_observable = new CounterUpdateObservable();

        /// <summary>
        /// Static Constructor for assigning Observable
        /// for handling notification.
        /// </summary>
        static CounterHookerSubcontractor()
        {
            // Static field initializers run before this body, so s_observable already exists when
            // the daily counter observer is subscribed, once for the class.
            s_observable.Subscribe(new CounterUpdateDailyCounterObserver());
        }

        /// <summary>
        /// This method calculates daily and total device counters
        /// and notify/updates all the observers/reducers registered.
        /// </summary>
        /// <param name="i_in">SubTask Instance Object contains
        /// device & its counter info </param>
        public static void Hook(SubtaskInstanceDTO i_in)
        {
            s_logger.Debug("Hook Counter Subtask from {0}/{1}", i_in.AgentId, i_in.DeviceId);

            // Empty or whitespace results are skipped with a warning, so nothing is stored for
            // them.
            if (string.IsNullOrWhiteSpace(i_in.Result))
            {
                s_logger.Warn("no result in counter subtask result.");
                return;
            }
            
            try
            {
                // get daily counter object from subtask's result.
                DeviceCounterDto dto = JsonConvert.DeserializeObject<DeviceCounterDto>(i_in.Result);

                if (dto == null)
                {
                    s_logger.Warn("null result in counter subtask result.");
                    return;
                }


                s_logger.Debug("counter reducer: {0}", dto.Reducer);

                var reducer = s_reducerFactory.Create(dto.Reducer);
                var reducedCounts = reducer.Reduce(i_in.DeviceId, dto.Counts, dto.AtUtc, dto.AtLocal);

                // build the DeviceCounter db objects.
                DeviceCounter deviceCounter = new DeviceCounter(i_in.DeviceId, dto.AtUtc, dto.AtLocal, reducedCounts);

                
                CounterUpdate update = null;
                // save it in DB and calculate with past counters.
                using (NodeProvider np = new NodeProvider())
                {
                    // The previous reading is fetched before AddDeviceCounter stores the new one,
                    // so PrevCounter holds the earlier reading. It may be null, and the daily
                    // observer then skips the update.
                    update = new CounterUpdate(deviceCounter, np.GetDeviceCounter(i_in.DeviceId));
                    np.AddDeviceCounter(deviceCounter, dto.ExtraJson);
                }

                // The reading is already saved here, so a failure in the observer or reducer is
                // only logged and never reaches the outer handlers. The observable also catches
                // each observer's own exceptions.
                try
                {
                    s_observable.Update(update);

                    reducer.Update(update);
                }
                catch (Exception exCounterUpdate)
                {
                    s_logger.Error("exception in observable or reducer: {0}", exCounterUpdate.StackTrace);
                }
            }
            catch (JsonSerializationException e)
            {
                s_logger.Error(e, "could not deserialize to DeviceCounterDTO: {0}", i_in.Result);
            }
            catch (KeyNotFoundException)
            {
                // A KeyNotFoundException from anywhere in the block is logged as a missing
                // reducer.
                s_logger.Error("no reducer exist.");
            }
            catch (Exception e)
            {
                s_logger.Error(e, "unexpected exception thrown by injected counter class: {0}", e.Message);
            }
        }

        /// <summary>
        /// Slots come from the number captured by group 1 of DeviceCounter.RegexCounter; a key
        /// whose group 1 captures "07" fills slot 7. Keys that don't match are skipped, a null
        /// dictionary gives all nulls, and a number of 40 or more throws IndexOutOfRangeException.
        /// </summary>
        public static long? [] DictToArray(IDictionary<string, long> counts)
        {
            var result = new long?[40];
            if (null != counts)
            {
                foreach (var key in counts.Keys)
                {
                    Match match = DeviceCounter.RegexCounter.Match(key);
                    if (match.Success)
                    {
                        result[int.Parse(match.Groups[1].Value)] = counts[key];
                    }
                }
            }
            return result;
        }
    }
}
