/*
 * Listens for SLP SA advertisement datagrams on multicast groups on each local address of one
 * address family and passes each one to subscribed observers. Start opens one UDP socket per local
 * address, joins the multicast groups on it and runs one background receive thread per socket,
 * plus a single processing thread. Receive threads decode each datagram and push it into a shared
 * queue guarded by m_queueSync, setting a manual-reset event when the queue goes from empty to one
 * item. The processing thread waits on that event, drains the queue and calls every observer. Stop
 * closes the sockets and aborts the threads, and Dispose calls Stop before releasing the event.
 */
using Selnevel.PelneNex.Protocol.Slp.Message;
using Selnevel.PelneNex.Protocol.Slp.Utility;
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Threading;


namespace Selnevel.PelneNex.Protocol.SlpSAA
{
    public class NotifyListener : IDisposable
    {
        private AddressFamily m_addressFamily;
        private int m_port;
        private IPAddress m_multicastIPv4;
        /// <summary>
        /// Filled only in IPv6 mode, where every listed group is joined; in IPv4 mode
        /// m_multicastIPv4 holds the single group instead.
        /// </summary>
        private List<IPAddress> m_multicastIPv6;
        private IList<INotifyObserver> m_observers = new List<INotifyObserver>();

        /// <summary>
        /// Set by Start before any thread is created and cleared by Stop; the receive loops and the
        /// processing loop run only while it is true.
        /// </summary>
        private bool m_recieving;
        private List<Socket> m_socketList = new List<Socket>();
        private List<Thread> m_receiveThreadList = new List<Thread>();

        /// <summary>
        /// Guards m_queue together with the Set and Reset of m_waitHandle, so a reset after finding
        /// the queue empty cannot overlap an enqueue that sets it.
        /// </summary>
        private object m_queueSync = new object();
        private object m_startSync = new object();
        private Queue<EventData> m_queue = new Queue<EventData>();
        /// <summary>
        /// Manual-reset: stays signalled from the moment the queue gains its first item until
        /// dequeueEventData finds it empty.
        /// </summary>
        private ManualResetEvent m_waitHandle = new ManualResetEvent(false);
        private Thread m_processThread;

        public NotifyListener(AddressFamily i_addF, int i_Port, List<String> i_multicastIpList)
        {
            this.m_addressFamily = i_addF;
            this.m_port = i_Port;

            if (AddressFamily.InterNetworkV6 == m_addressFamily)
            {
                this.m_multicastIPv6 = new List<IPAddress>();

                foreach (String ip in i_multicastIpList)
                {
                    this.m_multicastIPv6.Add(IPAddress.Parse(ip));
                }
            }
            else
            {
                // Only the first entry is used; an empty list leaves m_multicastIPv4 null.
                foreach (String ip in i_multicastIpList)
                {
                    this.m_multicastIPv4 = IPAddress.Parse(ip);
                    break;
                }
            }
        }

        public NotifyListener(AddressFamily i_addF, int i_Port, String i_multicastIp)
        {
            this.m_addressFamily = i_addF;
            this.m_port = i_Port;

            if (AddressFamily.InterNetworkV6 == m_addressFamily)
            {
                this.m_multicastIPv6 = new List<IPAddress>();
                this.m_multicastIPv6.Add(IPAddress.Parse(i_multicastIp));
            }
            else
            {
                this.m_multicastIPv4 = IPAddress.Parse(i_multicastIp);
            }
        }


        public void Subscribe(INotifyObserver i_observer)
        {
            if (i_observer == null)
            {
                throw new ArgumentNullException("i_observer is null");
            }

            // Duplicates are ignored, so an observer is notified once per advertisement however
            // many times it subscribes.
            if (!this.m_observers.Contains(i_observer))
            {
                this.m_observers.Add(i_observer);
            }
        }

        public void UnSubscribe(INotifyObserver i_observer)
        {
            if (i_observer == null)
            {
                throw new ArgumentNullException("i_observer is null");
            }

            if (this.m_observers.Contains(i_observer))
            {
                this.m_observers.Remove(i_observer);
            }
        }

        public void Start()
        {
            lock (this.m_startSync)
            {
                // A second Start while running does nothing; m_startSync keeps two concurrent
                // callers from both creating sockets.
                if (!this.m_recieving)
                {
                    // プロトコルスタック毎にソケットを作成し, マルチキャストグループ(SLPマルチキャストアドレス)に登録.
                    List<IPAddress> ipAddressList = this.getAllLocalIpAddress();
                    if (ipAddressList == null)
                    {
                        return;
                    }
                    foreach (IPAddress ip in ipAddressList)
                    {
                        this.m_socketList.Add(this.getReceiveSocket(ip));
                    }

                    if (this.m_socketList != null)
                    {
                        // プロトコルスタック毎にスレッドを作成し, SAA受付開始.
                        this.m_recieving = true;
                        // m_recieving is set just above, before any thread starts, because each
                        // receive loop exits at once if it reads false.
                        foreach (Socket socket in m_socketList)
                        {
                            Thread receiveThread = new Thread(new ParameterizedThreadStart(this.receiveEvent));
                            receiveThread.IsBackground = true;
                            receiveThread.Start(socket);
                            this.m_receiveThreadList.Add(receiveThread);
                        }
                        Thread.Sleep(50);
                    }

                    // The processing thread starts even when no local address was found, in which
                    // case it only waits on the event.
                    this.m_processThread = new Thread(new ThreadStart(processEvent));
                    this.m_processThread.IsBackground = true;
                    this.m_processThread.Start();
                }
            }
        }

        public void Stop()
        {
            // Stop takes no lock and does nothing unless Start has set m_recieving.
            if (this.m_recieving)
            {
                if (m_receiveThreadList != null)
                {
                    // マルチキャストグループ(SLPマルチキャストアドレス)から脱退し, SAA受付終了.
                    foreach (Socket sock in m_socketList)
                    {
                        // Closing a socket makes a ReceiveFrom blocked on it fail, which ends that
                        // receive thread through its general catch.
                        sock.Close();
                        sock.Dispose();
                    }
                    foreach (Thread thr in m_receiveThreadList)
                    {
                        thr.Abort();
                    }
                }
                if (this.m_processThread != null)
                {
                    this.m_processThread.Abort();
                }
                this.m_recieving = false;
            }
        }

        private void receiveEvent(object i_socket)
        {
            // Thread.ResetAbort in the abort handler keeps the abort from being raised again at
            // the end of the catch; any other failure, such as the socket closed by Stop, ends the
            // loop silently.
            try
            {
                Socket recieveSocket = i_socket as Socket;

                while (this.m_recieving)
                {
                    // A fresh 1024-byte buffer per datagram; the whole buffer, including unused
                    // trailing zero bytes, is handed to the decoder.
                    byte[] buffer = new byte[1024];
                    EndPoint senderPoint = null;
                    // ReceiveFrom needs an endpoint of the socket's family to fill in; it is
                    // replaced by the sender's address.
                    if (AddressFamily.InterNetworkV6 == m_addressFamily)
                    {
                        senderPoint = new IPEndPoint(IPAddress.IPv6Any, 0);
                    }
                    else
                    {
                        senderPoint = new IPEndPoint(IPAddress.Any, 0);
                    }

                    // SAAリクエストメッセージ&SAAアドバタイズメントメッセージを受信.
                    recieveSocket.ReceiveFrom(buffer, ref senderPoint);

                    // 受信データの解析を行いキューに積む.
                    ISLPMessage decodedMessage = SLPDecodeFactory.GetSLPMessage(buffer);
                    // Anything that is not an SA advertisement, or decodes to null, stays null and
                    // is still queued; the processing loop treats a null as the end of one drain
                    // pass and, because the event stays set, starts the next pass without waiting.
                    EventData ed = null;
                    if (decodedMessage != null && SAAdvertisement.FUNCITONID_SAADVERTISEMENT == decodedMessage.SLPHeader.FunctionID)
                    {
                        // SAアドバタイズメント.
                        ed = new EventData((IPEndPoint)senderPoint, (SAAdvertisement)decodedMessage, DateTime.UtcNow);
                    }
                    lock (this.m_queueSync)
                    {
                        this.m_queue.Enqueue(ed);
                        // Only the empty-to-one transition signals; while items remain the event
                        // is already set.
                        if (1 == this.m_queue.Count)
                        {
                            this.m_waitHandle.Set();
                        }
                    }
                }
            }
            catch (ThreadAbortException)
            {
                // 通信停止時に発生.
                Thread.ResetAbort();

            }
            catch (Exception)
            {
            }
        }

        private void processEvent()
        {
            while (this.m_recieving)
            {
                // An exception from parsing attributes or from an observer abandons the current
                // pass; since the event stays set while items remain, the next pass picks them up.
                try
                {
                    // Returns at once while the event is set, that is, while the queue may hold
                    // items.
                    this.m_waitHandle.WaitOne();
                    EventData tempEventData = null;

                    while ((tempEventData = this.dequeueEventData()) != null)
                    {
                        // The attribute dictionary is built once per advertisement and the same
                        // instance goes to every observer.
                        Dictionary<String, String> attrData
                            = SLPHelper.GetAttrData(tempEventData.RcvSAAMessage.AttrList);

                        // バインド済みGUIにSA情報を通知する.
                        foreach (INotifyObserver tempObserver in this.m_observers)
                        {
                            // Observers run on this processing thread, one after another, with the
                            // sender endpoint, the advertised URL, the UTC receive time and the
                            // parsed attributes.
                            tempObserver.Received(
                                tempEventData.RcvEndPoint,
                                tempEventData.RcvSAAMessage.URL.ToString(),
                                tempEventData.RcvDateTime,
                                attrData);
                        }

                    }
                }
                catch (Exception)
                {
                    // スレッド停止時.
                }
            }
        }

        /// <summary>
        /// EventDataキューからデータ取得.
        /// </summary>
        /// <returns></returns>
        private EventData dequeueEventData()
        {
            EventData eventData = null;

            lock (this.m_queueSync)
            {
                try
                {
                    // Dequeue throws on an empty queue; that is how emptiness is detected here.
                    eventData = this.m_queue.Dequeue();
                }
                catch (InvalidOperationException)
                {
                    // Reset happens under the same lock as the receivers' Set, so an item enqueued
                    // right after cannot be left with the event unsignalled.
                    this.m_waitHandle.Reset();
                }
            }

            return eventData;
        }

        /// <summary>
        /// 全てのローカルIPアドレスを取得．
        /// </summary>
        /// <returns>ローカルIPアドレスリスト</returns>
        private List<IPAddress> getAllLocalIpAddress()
        {
            // Thrown out of Start when IPv6 is asked for on a system without it; no socket or
            // thread has been created by then.
            if (this.m_addressFamily == AddressFamily.InterNetworkV6 && !Socket.OSSupportsIPv6)
            {
                throw new ArgumentException();
            }

            List<IPAddress> ipAddressList = new List<IPAddress>();

            // An empty host name resolves the local machine's own addresses.
            IPAddress[] ips = Dns.GetHostEntry(@"").AddressList;

            foreach (IPAddress ip in ips)
            {
                if (this.m_addressFamily == AddressFamily.InterNetworkV6)
                {
                    // IPv6
                    if (AddressFamily.InterNetworkV6 == ip.AddressFamily)
                    {
                        ipAddressList.Add(ip);
                    }
                }
                else
                {
                    // IPv4
                    if (AddressFamily.InterNetworkV6 != ip.AddressFamily)
                    {
                        // In IPv4 mode every non-IPv6 address is kept.
                        ipAddressList.Add(ip);
                    }
                }
            }
            // Never null; may be empty, in which case Start opens no sockets.
            return ipAddressList;
        }

        /// <summary>
        /// SLPで使用する受信用のソケットを取得する．
        /// </summary>
        /// <param name="i_ip">ローカルIPアドレス</param>
        /// <returns>受信用のソケット</returns>
        private Socket getReceiveSocket(IPAddress i_ip)
        {
            EndPoint localEP = new IPEndPoint(i_ip, this.m_port);
            Socket socket = new Socket(this.m_addressFamily, SocketType.Dgram, ProtocolType.Udp);
            // ReuseAddress is set before Bind so the port can be shared with other sockets already
            // bound to it.
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);     // ポート使用可
            socket.Bind(localEP);

            if (this.m_addressFamily == AddressFamily.InterNetworkV6)
            {
                // IPv6 Multicast Group
                foreach (IPAddress ip in this.m_multicastIPv6)
                {
                    // The local address's ScopeId is passed as the interface index, so the group
                    // is joined on the interface that owns the address; for example a link-local
                    // address with scope 12 joins on interface 12, while a ScopeId of 0 leaves the
                    // choice to the system.
                    IPv6MulticastOption option = new IPv6MulticastOption(ip, i_ip.ScopeId);
                    socket.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.AddMembership, option);
                }
            }
            else
            {
                // IPv4 Multicast Group
                MulticastOption option = new MulticastOption(this.m_multicastIPv4, i_ip);
                // The single IPv4 group is joined on the interface that owns i_ip.
                socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, option);
            }

            return socket;
        }

        public void Dispose()
        {
            Dispose(true);
            // ガベージコレクタによるファイナライザ呼び出しを抑止する
            System.GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // 実際にDisposeする。
            if (disposing)
            {
                // マネージオブジェクトを破棄する
                // Stopped first, so no thread is left waiting on the disposed handle.
                Stop();
                // Sockets closed by Stop are disposed again here; if Start never ran the list is
                // empty.
                foreach (Socket sock in m_socketList)
                {
                    sock.Dispose();
                }
                this.m_waitHandle.Dispose();
            }
        }


    }
}
