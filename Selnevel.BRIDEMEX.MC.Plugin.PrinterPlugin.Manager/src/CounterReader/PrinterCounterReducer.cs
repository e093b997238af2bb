/*
 * Turns a device's counter dictionary into an array through a shared helper, and passes every
 * counter update to one observable.
 */
using Selnevel.BRIDEMEX.MC.Node;
using System;
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.CounterReader
{
    public class PrinterCounterReducer : CounterReducer
    {
        /// <summary>
        /// Created once in the static constructor, so every reducer instance publishes to this
        /// single observable.
        /// </summary>
        private static readonly CounterUpdateObservable s_observable;

        static PrinterCounterReducer()
        {
            s_observable = new CounterUpdateObservable();
        }

        public override long?[] Reduce(Guid deviceId, IDictionary<string, long> counts, DateTime utc, DateTime local)
        {
            return CounterHookerSubcontractor.DictToArray(counts);
        }

        public override void Update(CounterUpdate update)
        {
            s_observable.Update(update);
        }
    }
}
