namespace Selnevel.PelneNex.Protocol.Wls.SspiInterface
{
    /// <summary>
    /// 処理分類:WlsDiagManager識別コード 
    /// </summary>
    internal class ClassId
    {
        #region 静的フィールド(private)
        /// <summary>
        /// コンストラクタ識別
        /// </summary>
        private ClassId() { }
        #endregion

        #region 静的フィールド(public)
        /// <summary>
        /// SSPIClientWrapper
        /// </summary>
        public static readonly uint SSPIClientWrapper = 0x4000;
        #endregion
    }
}

namespace Selnevel.PelneNex.Protocol.Wls.SspiInterface.ApiCode
{
    /// <summary>
    /// SSPIClientWrapper関数識別コード一覧
    /// </summary>
    internal class SSPIClientWrapper
    {
        #region 静的フィールド(private)
        /// <summary>
        /// コンストラクタ禁止
        /// </summary>
        private SSPIClientWrapper()
        {
        }
        #endregion

        #region 静的フィールド(public)
        /// <summary>
        /// SSPIClientWrapper.Constructor
        /// </summary>
        public static readonly uint Constructor = SspiInterface.ClassId.SSPIClientWrapper | 0x100;

        /// <summary>
        /// SSPIClientWrapper.Authenticate
        /// </summary>
        public static readonly uint Authenticate = SspiInterface.ClassId.SSPIClientWrapper | 0x200;

        /// <summary>
        /// SSPIClientWrapper.initNTLM
        /// </summary>
        public static readonly uint initNTLM = SspiInterface.ClassId.SSPIClientWrapper | 0x300;

        /// <summary>
        /// createClientInitNTLMSession
        /// </summary>
        public static readonly uint createClientInitNTLMSession = SspiInterface.ClassId.SSPIClientWrapper | 0x400;

        /// <summary>
        /// createClientProcNTLM
        /// </summary>
        public static readonly uint createClientProcNTLM = SspiInterface.ClassId.SSPIClientWrapper | 0x500;
        #endregion
    }
}
