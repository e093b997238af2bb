using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
using System;
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.MC.Node
{
    /// <summary>
    /// Concrete reducers are created by name through NamedInstanceFactory using the CounterReducer
    /// postfix.
    /// </summary>
    public abstract class CounterReducer
    {
        public static readonly string CounterReducerPostfix = "CounterReducer";

        /// <summary>
        /// this method must be provided.
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="counts"></param>
        /// <param name="utc"></param>
        /// <param name="local"></param>
        /// <returns>the reduced/calculated value in the form of long array.</returns>
        public abstract long?[] Reduce(Guid deviceId, IDictionary<string, long> counts, DateTime utc, DateTime local);

        /// <summary>
        /// this method is an optional method.
        /// </summary>
        /// <param name="update"></param>
        public virtual void Update(CounterUpdate update)
        {}
    }
}
