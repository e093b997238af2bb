/*
 * Declares attribute 1003, which uses the same unsigned-short support-list base as 1001 and
 * differs from it only in the ID that AttributeId returns.
 */
using System;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;

namespace Selnevel.BRIDEMEX.FontManager.Cpca
{
  public class CpcaAtt01003_SupervisorAttributesSupported : 
                                                                CpcaAbsAttUnsignedShortSupportList16
  {
    // --------------------------------------------------------------------------------
    // メンバ変数
    // --------------------------------------------------------------------------------
    public const UInt16 ID = 1003;

    public override UInt16 AttributeId { get { return ID; } }
  }
}
