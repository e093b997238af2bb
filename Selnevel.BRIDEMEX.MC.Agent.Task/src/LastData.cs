using System;

namespace Selnevel.BRIDEMEX.MC.Agent.Task
{
    /// <summary>
    /// Last Data class
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class LastData<T>
    {
        /// <summary>
        /// Time the value was fetched, letting callers judge its age.
        /// </summary>
        public DateTime RetrivedAt { get; set; }
        public T Data { get; set; }
    }
}
