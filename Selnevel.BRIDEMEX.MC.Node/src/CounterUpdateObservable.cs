using NLog;
using System;
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.MC.Node
{   
    /// <summary>
    /// observable that update all observers of counter.
    /// </summary>
    public class CounterUpdateObservable : IObservable<CounterUpdate>
    {
        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Observers are never removed, and Subscribe returns null instead of an unsubscriber.
        /// </summary>
        private readonly IList<IObserver<CounterUpdate>> m_observers = new List<IObserver<CounterUpdate>>();

        /// <summary>
        /// allow subscriber to subscribe to notifications(update) of counter.
        /// </summary>
        /// <param name="observer">observer subscriber</param>
        /// <returns>IDisposable</returns>
        public IDisposable Subscribe(IObserver<CounterUpdate> observer)
        {
            m_observers.Add(observer);
            return null;
        }

        /// <summary>
        /// to be called when a new update is recieved by Observable
        /// and notifies all registered Observer/subscriber for further processing.
        /// </summary>
        /// <param name="update">DTO object for device counter</param>
        public void Update(CounterUpdate update)
        {
            foreach (var observer in m_observers)
            {
                try
                {
                    // Each observer is isolated, so one throwing does not stop the rest from being
                    // notified.
                    observer.OnNext(update);
                }
                catch (Exception e)
                {
                    s_logger.Warn(e);
                }
            }
        }
    }
}
