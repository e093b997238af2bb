/*
 * Pushes a JSON map of device counts per error level to every registered status websocket.
 * SendDevicesStatusLazy coalesces bursts of requests: the first call sets a flag and starts a
 * one-shot 10 second timer, and later calls return while the flag is set. When the timer fires,
 * SendDevicesStatus sends and the flag is cleared. Callers register sockets directly in the public
 * Client list.
 */
using System;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Timers;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Node;
using Newtonsoft.Json;
using NLog;
using Timer = System.Timers.Timer;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries
{
    /// <summary>
    /// manages all the status websockets client
    /// </summary>
    public static class StatusWebSocket
    {
        private static Logger s_logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// gets the list of all the clients
        /// </summary>
        public static List<WebSocket> Client { get; }

        private static Timer timer;
        /// <summary>
        /// True from the first lazy request until the timer-driven send has finished.
        /// </summary>
        private static bool IsStatusChanged;
        /// <summary>
        /// Timer interval in milliseconds: 10 * 1000 is 10 seconds.
        /// </summary>
        private const int SendStatusDelay = 10 * 1000;

        /// <summary>
        /// initialize the statue socket client list and the property
        /// </summary>
        static StatusWebSocket()
        {
            Client = new List<WebSocket>();
            timer = new Timer();
            IsStatusChanged = false;
            timer.Elapsed += SendDevicesStatusEvent;
            timer.Interval = SendStatusDelay;
            // One-shot: the timer fires once per Start, and only SendDevicesStatusLazy starts it
            // again.
            timer.AutoReset = false;
        }

        /// <summary>
        /// sends the devices status to the client with a delay
        /// </summary>
        public static void SendDevicesStatusLazy()
        {
            // Calls at 0 s, 3 s and 7 s produce a single send at about 10 s.
            if (IsStatusChanged)
            {
                return;
            }
            
            IsStatusChanged = true;
            timer.Start();
        }

        private static void SendDevicesStatusEvent(object sender, ElapsedEventArgs e)
        {
            timer.Stop();
            SendDevicesStatus();
            // Cleared only after the send, so requests arriving while it runs are dropped, not
            // queued.
            IsStatusChanged = false;
        }

        /// <summary>
        /// sends the devices status to the clients
        /// </summary>
        public static void SendDevicesStatus()
        {
            // With no clients the device counts are not even queried.
            if (Client.Count <= 0)
            {
                s_logger.Info("There is no websocket client registered.");
                return;
            }

            try
            {
                IDictionary<DeviceStatusDTO.ErrorLevel, int> deviceStatusCount;
                using (var cdr = new NodeProvider())
                {
                    // The counts are read once and the same serialized buffer goes to every
                    // client.
                    deviceStatusCount = cdr.GetDeviceStatusCount(null);
                }

                var res = JsonConvert.SerializeObject(deviceStatusCount);

                var returnBuffer = new ArraySegment<byte>(Encoding.UTF8.GetBytes(res));
                // SendAsync is not awaited, so failures of the send tasks are not seen by the
                // catch below.
                System.Threading.Tasks.Parallel.ForEach(Client, p => {
                    p.SendAsync(returnBuffer, WebSocketMessageType.Text, true, CancellationToken.None);
                });
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so the timer callback and direct callers never
                // see an exception.
                s_logger.Error(e, "unexpected exception thrown by SendDevicesStatus method: {0}", e.Message);
            }
        }


    }
}
