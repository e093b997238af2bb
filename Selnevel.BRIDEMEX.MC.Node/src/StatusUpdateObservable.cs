/*
 * Passes StatusUpdate values to every subscribed observer, in subscription order. An exception
 * from one observer is logged as a warning, and the remaining observers still receive the update.
 */
using System;
using System.Collections.Generic;
using NLog;

namespace Selnevel.BRIDEMEX.MC.Node
{
    public class StatusUpdateObservable : IObservable<StatusUpdate>
    {
        private readonly IList<IObserver<StatusUpdate>> m_observers = new List<IObserver<StatusUpdate>>();

        public IDisposable Subscribe(IObserver<StatusUpdate> observer)
        {
            // Duplicates are not checked, so an observer added twice gets each update twice.
            m_observers.Add(observer);
            return null;
        }

        public void Update(StatusUpdate update)
        {
            foreach (var observer in m_observers)
            {
                try
                {
                    observer.OnNext(update);
                }
                catch (Exception ex)
                {
                    //Dont want to crash observable on observer errors
                    s_logger.Warn(ex);
                }
            }
        }

        private static Logger s_logger = LogManager.GetCurrentClassLogger();
    }
}
