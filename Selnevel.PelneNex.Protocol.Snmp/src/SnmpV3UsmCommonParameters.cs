using System;
using System.Diagnostics;


namespace Selnevel.PelneNex.Protocol.Snmp
{
    /// <summary>
    /// SnmpV3のUSM(User−BasedSecurityModel)で必要となるパラメータをまとめたクラス
    /// </summary>
    public class SnmpV3UsmCommonParameters
    {
        /// <summary>
        /// The engine ID is copied on the way in and on the way out, so no caller can change the
        /// stored bytes through a shared array.
        /// </summary>
        private byte[] m_engineId;
        private int m_engineBoots;
        private int m_engineTime;
        private DateTime m_instanceCreated;
        private Stopwatch m_sinceCreated;

        /// <summary>
        /// SnmpV3UsmCommonParametersのデフォルトコンストラクタ
        /// </summary>
        public SnmpV3UsmCommonParameters()
            : this(new byte[0])
        {
        }


        /// <summary>
        /// SnmpV3UsmCommonParametersのコンストラクタ
        /// </summary>
        /// <param name="i_engineId">エンジンID</param>
        public SnmpV3UsmCommonParameters(byte[] i_engineId)
            : this(i_engineId, 0, 0)
        {
        }


        /// <summary>
        /// SnmpV3UsmCommonParametersのコンストラクタ
        /// </summary>
        /// <param name="i_engineId">エンジンID</param>
        /// <param name="i_engineBoots">再起動カウンタ</param>
        /// <param name="i_engineTime">エンジン時刻</param>
        public SnmpV3UsmCommonParameters(byte[] i_engineId, int i_engineBoots, int i_engineTime)
        {
            // A null engine ID throws here; the default constructor passes an empty array instead.
            m_engineId = (byte[])i_engineId.Clone();
            m_engineBoots = i_engineBoots;
            m_engineTime = i_engineTime;
            // The creation time is the reference point for EngineTime. The engine time passed in
            // is taken as the value at this moment.
            m_instanceCreated = DateTime.Now;
            m_sinceCreated = Stopwatch.StartNew();
        }


        /// <summary>
        /// エンジンIDを取得する
        /// </summary>
        public byte[] EngineId
        {
            get { return (byte[])m_engineId.Clone(); }
        }


        /// <summary>
        /// 再起動カウンタを取得する
        /// </summary>
        public int EngineBoots
        {
            // The boot count is fixed at construction and never advances here.
            get { return m_engineBoots; }
        }


        /// <summary>
        /// エンジン時刻を取得する
        /// </summary>
        public int EngineTime
        {
            // Engine time advances with a monotonic timer. For example, a start value of 100 read
            // 30.4 seconds after construction gives 130, because the cast drops the fraction.
            get { return m_engineTime + (int)(m_sinceCreated.Elapsed.TotalSeconds); }
        }
    }
}
