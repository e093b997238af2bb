/*
 * Detects whether a printer has rebooted by polling its SNMP sysUpTime and comparing it with the
 * value it would have reached had it kept running. The constructor records a baseline uptime and
 * timestamp. ConfirmAsync then starts two one-shot timers: a poll timer that re-arms itself and a
 * timeout timer. Whichever of them first acts under SyncRoot sets Finished and invokes the
 * callback. Confirm wraps this by blocking on a monitor until the callback pulses it, then may
 * poll once more with freshly fetched parameters. Dispose closes whichever timers exist.
 */
using Selnevel.PelneNex.Protocol.Snmp.Smop;
using System;
using System.Threading;
using System.Timers;

namespace Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons
{
    /// <summary>
    /// Reboot確認クラス
    /// </summary>
    public class DeviceRebootConfirmer : IDisposable
    {
        /// <summary>
        /// OidName定数
        /// </summary>
        private readonly string OidName = "sysUptime";
        /// <summary>
        /// Oid定数
        /// </summary>
        private readonly string Oid = "1.3.6.1.2.1.1.3.0";

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="addr">IP.Addressインスタンス</param>
        /// <param name="param">snmpParamsインスタンス</param>
        /// <param name="deviceId">deviceId情報</param>
        public DeviceRebootConfirmer(System.Net.IPAddress addr, SnmpParameters param, Guid deviceId = default(Guid))
        {
            this.Address = addr;
            this.SnmpParams = param;
            this.DeviceId = deviceId;
            this.CallBack = null;

            // The baseline must be taken before the reboot starts, since every later reading is
            // compared against it; a failed read stores -1.
            this.Init();
        }

        /// <summary>
        /// 初期化
        /// </summary>
        private void Init()
        {
            this.FirstCheckUpTime = this.ReceiveUptime();
            this.Epoch = DateTime.UtcNow;
        }

        /// <summary>
        /// 非同期コンファーム
        /// </summary>
        /// <param name="period">問い合わせ間隔</param>
        /// <param name="timeout">リブート完了のタイムアウト</param>
        /// <param name="callback">コールバック名</param>
        public void ConfirmAsync(int period, int timeout, Action<bool> callback)
        {
            // -1 means Init could not read the baseline, and without it IsRebooted has nothing to
            // compute an expected uptime from.
            if (this.FirstCheckUpTime < 0) { throw new InvalidOperationException("can't get sysUptime before start rebooting"); }

            this.CallBack = callback;
            this.Finished = false;
            // Both timers are one-shot; the poll timer is re-armed only after a poll finishes, so
            // polls never overlap even when an SNMP request outlasts period.
            this.TimeoutChecker = new System.Timers.Timer(timeout);
            this.TimeoutChecker.Elapsed += this.TimeoutCheckerHandler;
            this.TimeoutChecker.AutoReset = false;
            this.RebootedChecker = new System.Timers.Timer(period);
            this.RebootedChecker.Elapsed += this.RestartedCheckerHandler;
            this.RebootedChecker.AutoReset = false;
            this.TimeoutChecker.Start();
            this.RebootedChecker.Start();
        }

        /// <summary>
        /// 同期コンファーム
        /// </summary>
        /// <param name="period">問い合わせ間隔</param>
        /// <param name="timeout">リブート完了のタイムアウト</param>
        /// <returns>リブートステータス</returns>
        public bool Confirm(int period, int timeout)
        {
            bool restarted = false;
            // The monitor is taken before the timers start so the callback, which must enter the
            // same monitor to pulse, cannot pulse before Wait begins; a pulse sent earlier would
            // be lost and Confirm would block.
            Monitor.Enter(this);
            this.ConfirmAsync(
                period,
                timeout,
                r =>
                {
                    restarted = r;
                    Monitor.Enter(this);
                    Monitor.Pulse(this);
                    Monitor.Exit(this);
                });
            // Wait releases the monitor, letting the callback in, and returns after its Pulse once
            // the lock is free again.
            Monitor.Wait(this);
            Monitor.Exit(this);

            // A timeout is not final when a device id was given: IsRebootedAtLast fetches
            // parameters for that device and polls once more.
            if(restarted == false && DeviceId != Guid.Empty)
            {
                restarted = this.IsRebootedAtLast();
            }
            return restarted;
        }

        /// <summary>
        /// リブートハンドラー
        /// </summary>
        /// <param name="sender">オブジェクト</param>
        /// <param name="e">Eventinstance</param>
        private void RestartedCheckerHandler(object sender, ElapsedEventArgs e)
        {
            // The SNMP query runs outside the lock so a slow device does not hold up the timeout
            // handler; only the decision is made under the lock.
            bool isRebooted = this.IsRebooted();
            lock (this.SyncRoot)
            {
                // Finished lets only one of the two handlers report; the later one returns without
                // invoking the callback again.
                if (this.Finished) { return; }
                if (isRebooted)
                {
                    this.Finished = true;
                    this.TimeoutChecker.Stop();
                    this.CallBack?.Invoke(true);
                }
                else
                {
                    // Re-arms the poll for another period; polling continues until a reboot is
                    // seen or the timeout handler sets Finished.
                    this.RebootedChecker.Start();
                }
            }
        }

        /// <summary>
        /// コールバック
        /// </summary>
        /// <param name="sender">オブジェクト</param>
        /// <param name="e">Eventinstance</param>
        private void TimeoutCheckerHandler(object sender, ElapsedEventArgs e)
        {
            lock (this.SyncRoot)
            {
                if (this.Finished) { return; }
                this.Finished = true;
                // A poll already past IsRebooted will still find Finished set and return without
                // reporting.
                this.RebootedChecker.Stop();
                this.CallBack?.Invoke(false);
            }
        }

        /// <summary>
        /// Uptime受信
        /// </summary>
        /// <returns>Request時間</returns>
        private Int64 ReceiveUptime()
        {
            // build request
            SmopRequest request = new SmopRequest();
            RequestOid requestOid = new RequestOid(this.OidName, this.Oid, null, null);
            request.Gets.Add(requestOid);
            try
            {
                // Receive Uptime
                SmopResponse response = request.GetResponse(this.Address, this.SnmpParams, null);
                ResponseOid oid = response.GetOid(this.OidName);
                // Any failure, such as no response, a missing OID or non-numeric text, falls to
                // the catch and yields -1.
                return long.Parse(oid.GetValueAsString());
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// リブート情報を取ります。
        /// </summary>
        /// <returns>リブートステース</returns>
        private bool IsRebooted()
        {
            var uptime = this.ReceiveUptime();
            var curr = DateTime.UtcNow;
            // An unreachable device, for instance one still restarting, counts as not yet
            // rebooted, so polling goes on.
            if (uptime < 0) { return false; }

            // Elapsed milliseconds divided by 10 give hundredths of a second, the unit of
            // sysUpTime. Example: baseline 100000, 60 s later expected is 106000.
            var uptimeDelta = (int)(curr - this.Epoch).TotalMilliseconds / 10;
            var uptimeExpected = uptimeDelta + this.FirstCheckUpTime;

            // A difference of 500 hundredths (5 s) or more means the uptime was reset. Example:
            // expected 106000, reading 3000 differs by 103000, so it is a reboot; reading 106200
            // differs by 200, so it is not.
            return (Math.Abs(uptime - uptimeExpected) >= 500);
        }

        /// <summary>
        /// リブートされているかチェックとっています。
        /// </summary>
        /// <returns>リブートの状態</returns>
        private bool IsRebootedAtLast()
        {
            try
            {
                // Looks up read-only SNMP parameters for DeviceId; when found they replace
                // SnmpParams and one more poll is made against the original baseline.
                var sp = Snmp.Device.GetValidSnmpParameters
                    (this.DeviceId, DTO.MA.DeviceAuthInfoDto.AccessPrivilege.ReadOnly,
                     this.SnmpParams.Timeout / 1000,
                     this.SnmpParams.Retries);
                if (sp != null)
                {
                    this.SnmpParams = sp;
                    return this.IsRebooted();
                }
            }
            catch { }
            // Both a null lookup result and any exception end here as not rebooted.
            return false;
        }

        #region dispose
        /// <summary>
        /// resource解放
        /// </summary>
        /// <param name="disposing">dispose引数</param>
        protected virtual void Dispose(bool disposing)
        {
            // disposedValue makes repeated Dispose calls do nothing; the timers are null when
            // ConfirmAsync was never called, hence the null checks.
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    if (this.TimeoutChecker != null)
                    {
                        this.TimeoutChecker.Close();
                        this.TimeoutChecker.Dispose();
                    }

                    if (this.RebootedChecker != null)
                    {
                        this.RebootedChecker.Close();
                        this.RebootedChecker.Dispose();
                    }
                }

                this.disposedValue = true;
            }
        }

        /// <summary>
        /// インスタンスがDisposeされる時
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        private readonly System.Net.IPAddress Address;
        private readonly Guid DeviceId;
        private SnmpParameters SnmpParams;
        private Action<bool> CallBack;
        private DateTime Epoch;
        private long FirstCheckUpTime;
        private System.Timers.Timer RebootedChecker;
        private System.Timers.Timer TimeoutChecker;
        private bool disposedValue = false;
        private readonly object SyncRoot = new object();
        private bool Finished;
    }
}
