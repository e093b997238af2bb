/*
 * Fans out printer status updates to subscribed observers. Update calls each observer's OnNext in
 * subscription order; when one observer throws, the exception is logged as a warning and the
 * remaining observers are still called.
 */
using System;
using System.Collections.Generic;
using Selnevel.BRIDEMEX.MC.Node.Model;
using NLog;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.StatusMonitor
{
    public class PrinterStatusObservable : IObservable<PrinterStatusUpdate>
    {
        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        private readonly IList<IObserver<PrinterStatusUpdate>> m_observers = new List<IObserver<PrinterStatusUpdate>>();

        public IDisposable Subscribe(IObserver<PrinterStatusUpdate> observer)
        {
            m_observers.Add(observer);
            return null;
        }
        
        public void Update(PrinterStatusUpdate update)
        {
            foreach (var observer in m_observers)
            {
                try
                {
                    observer.OnNext(update);
                }
                catch (Exception e)
                {
                    s_logger.Warn(e);
                }
            }
        }
    }

    /// <summary>
    /// Carries one device's new status and the status it replaced; PrevStatus may be null, and the
    /// notification observer handles that case.
    /// </summary>
    public class PrinterStatusUpdate
    {
        public Guid DeviceId { get; set; }
        public DeviceStatus NewStatus { get; set; }
        public DeviceStatus PrevStatus { get; set; }

        public PrinterStatusUpdate(Guid deviceId, DeviceStatus newStatus, DeviceStatus prevStatus)
        {
            DeviceId = deviceId;
            NewStatus = newStatus;
            PrevStatus = prevStatus;
        }
    }
}
