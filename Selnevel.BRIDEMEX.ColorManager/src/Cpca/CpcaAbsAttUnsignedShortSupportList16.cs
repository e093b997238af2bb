using Selnevel.PelneNex.Protocol.Cpca.Data;

namespace Selnevel.BRIDEMEX.ColorManager.Cpca {
    /// <summary>
    /// Attribute listing two-byte IDs with their support (CpcaStructUnsignedShortSupport), with a
    /// two-byte count.
    /// </summary>
    public abstract class CpcaAbsAttUnsignedShortSupportList16 : CpcaAbsAttList16 {
        protected CpcaAbsAttUnsignedShortSupportList16() : base(typeof(CpcaStructUnsignedShortSupport)) {
        }
    }
}
