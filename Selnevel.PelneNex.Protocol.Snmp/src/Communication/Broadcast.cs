/*
 * Sends a single UDP datagram to a broadcast or group address and collects the datagrams that come
 * back to the sending port during a fixed sleep, returning them as sender-address and payload
 * pairs. Both overloads bind a UdpClient to i_srcPort, send, sleep i_timeoutMillisec and then
 * drain whatever the socket has buffered. The callback overload also keeps an asynchronous receive
 * chain running in asyncReceive, which fills the instance list m_receiveData. The lock object sync
 * that guards that list is static, so every Broadcast instance shares it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Selnevel.PelneNex.Protocol.Snmp.Communication
{
    public class Broadcast
    {
        #region Public methods
        /// <summary>
        /// Replies are read only after the sleep ends, and only those already buffered when the
        /// drain loop checks Available. Anything arriving later is not returned, and with no
        /// replies the result is an empty list.
        /// </summary>
        public List<KeyValuePair<IPAddress, byte[]>> SendMessage(int i_srcPort, int i_dstPort, IPAddress i_dstGroupAddress, byte[] i_message, int i_timeoutMillisec)
        {
            if (i_dstGroupAddress == null)
            {
                throw new ArgumentNullException();
            }
            if (i_message == null)
            {
                throw new ArgumentNullException();
            }

            List<KeyValuePair<IPAddress, byte[]>> receiveDataList = new List<KeyValuePair<IPAddress, byte[]>>(); 

            // UDPクライアント作成
            using (UdpClient client = new UdpClient(i_srcPort, i_dstGroupAddress.AddressFamily))
            {
                // データ送信
                IPEndPoint endPoint = new IPEndPoint(i_dstGroupAddress, i_dstPort);
                client.Send(i_message, i_message.Length, endPoint);

                // タイムアウト処理
                Thread.Sleep(i_timeoutMillisec);

                // データ受信
                IPEndPoint receiveEndPoint = new IPEndPoint(IPAddress.Any, i_srcPort);
                // Receive replaces receiveEndPoint with the sender's endpoint, so the Address
                // stored in each pair is the host that sent that datagram.
                while (client.Available != 0)
                {
                    receiveEndPoint.Address = IPAddress.Any;
                    byte[] receive = client.Receive(ref receiveEndPoint);

                    if (receive != null && receiveEndPoint.Address != null)
                    {
                        receiveDataList.Add(new KeyValuePair<IPAddress, byte[]>(receiveEndPoint.Address, receive)); 
                    }
                }
            }
            return receiveDataList;
        }

        /// <summary>
        /// Performs the same exchange, but the datagrams captured by asyncReceive are passed to
        /// i_callback on thread-pool threads after the socket is closed. The method blocks until
        /// every callback returns. The returned list holds only what the synchronous drain read.
        /// </summary>
        public List<KeyValuePair<IPAddress, byte[]>> SendMessage(int i_srcPort, int i_dstPort, IPAddress i_dstGroupAddress, byte[] i_message, int i_timeoutMillisec, Callback i_callback)
        {
            if (i_dstGroupAddress == null)
            {
                throw new ArgumentNullException();
            }
            if (i_message == null)
            {
                throw new ArgumentNullException();
            }
            if (i_callback == null)
            {
                throw new ArgumentNullException();
            }

            List<KeyValuePair<IPAddress, byte[]>> receiveDataList = new List<KeyValuePair<IPAddress, byte[]>>(); 

            // ブロードキャストのネクストホップのIPアドレス/ポート
            IPEndPoint ipEndPoint = new IPEndPoint(i_dstGroupAddress, i_dstPort);
            // UDPクライアント作成
            using (UdpClient client = new UdpClient(i_srcPort, i_dstGroupAddress.AddressFamily))
            {
                // 自バインドのIPアドレス/ポート
                IPEndPoint localIPEndPoint = new IPEndPoint(IPAddress.Any, i_srcPort);
                KeyValuePair<UdpClient, IPEndPoint> receiveState = new KeyValuePair<UdpClient, IPEndPoint>(client, localIPEndPoint); 

                // Clearing before Send keeps replies captured by an earlier call on this instance
                // out of this call's callbacks.
                m_receiveData.Clear();

                // データ送信
                client.Send(i_message, i_message.Length, ipEndPoint);

                // 受信完了時の処理を設定
                client.BeginReceive(asyncReceive, receiveState);

                // タイムアウト処理
                Thread.Sleep(i_timeoutMillisec);

                // Holding the lock keeps this drain from running while asyncReceive is inside its
                // own locked section on the same socket.
                lock (sync)
                {
                    // データ受信
                    IPEndPoint receiveEndPoint = new IPEndPoint(IPAddress.Any, i_srcPort);
                    while (client.Available != 0)
                    {
                        receiveEndPoint.Address = IPAddress.Any;
                        byte[] receive = client.Receive(ref receiveEndPoint);

                        if (receive != null && receiveEndPoint.Address != null)
                        {
                            receiveDataList.Add(new KeyValuePair<IPAddress, byte[]>(receiveEndPoint.Address, receive)); 
                        }
                    }
                }
            }

            // ReceiveData を使って所定の作業
            if (i_callback != null)
            {
                using (ManualResetEvent resetEvent = new ManualResetEvent(false))
                {
                    List<KeyValuePair<IPAddress, byte[]>> receivedSnapshot;
                    lock (sync)
                    {
                        receivedSnapshot = new List<KeyValuePair<IPAddress, byte[]>>(m_receiveData);
                    }

                    // 出力する応答数
                    int proc = receivedSnapshot.Count;

                    // 各応答の処理
                    foreach (KeyValuePair<IPAddress, byte[]> receive in receivedSnapshot)
                    {
                        // Example: three captured replies give proc = 3. Each work item decrements
                        // proc after its callback, and the one that brings it to 0 sets
                        // resetEvent. With no replies, proc stays 0, nothing is queued and the
                        // wait below is skipped. A manual-reset event stays set, so WaitOne also
                        // returns if Set ran first.
                        ThreadPool.QueueUserWorkItem(
                            x =>
                            {
                                i_callback(receive.Key, receive.Value);

                                if (Interlocked.Decrement(ref proc) == 0)
                                {
                                    resetEvent.Set();
                                }
                            });

                    }

                    if (proc != 0)
                    {
                        resetEvent.WaitOne();
                    }
                }
            }

            return receiveDataList;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Ends the pending receive under the lock, then re-arms BeginReceive with the same state
        /// so later datagrams keep arriving. Each non-empty datagram is stored with its sender;
        /// zero-length ones are dropped here, unlike in the synchronous loops. Any exception, such
        /// as EndReceive failing once the socket is disposed, is swallowed, which ends the chain.
        /// </summary>
        private void asyncReceive(IAsyncResult i_result)
        {
            try
            {
                UdpClient client = ((KeyValuePair<UdpClient, IPEndPoint>)i_result.AsyncState).Key;
                IPEndPoint localIPEndPoint = ((KeyValuePair<UdpClient, IPEndPoint>)i_result.AsyncState).Value;

                if (client != null)
                {
                    lock (sync)
                    {
                        if (client != null)
                        {
                            // データ受信
                            byte[] receive = client.EndReceive(i_result, ref localIPEndPoint);

                            // 次回受信のため非同期にデータ受信を起動
                            client.BeginReceive(asyncReceive, i_result.AsyncState);

                            // 受信データを保存
                            if (receive != null && receive.Length != 0 && localIPEndPoint.Address != null)
                            {
                                m_receiveData.Add(new KeyValuePair<IPAddress, byte[]>(localIPEndPoint.Address, receive));
                            }
                        }
                    }
                }
            }
            catch { }
        }
        #endregion

        #region Private data
        private List<KeyValuePair<IPAddress, byte[]>> m_receiveData = new List<KeyValuePair<IPAddress, byte[]>>();
        private static object sync = new object();

        /// <summary>
        /// SendMessageの用途1で受信処理を実施するコールバック関数のデリゲート
        /// </summary>
        public delegate void Callback(IPAddress i_ipAddress, byte[] i_receivedBytes);
        #endregion
    }
}
