/*
 * Declares attribute 1001 on the shared unsigned-short support-list base; the class adds nothing
 * but the ID that AttributeId returns.
 */
using System;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;

namespace Selnevel.BRIDEMEX.FontManager.Cpca
{
  public class CpcaAtt01001_SupervisorOperationsSupported : CpcaAbsAttUnsignedShortSupportList16
  {
    // --------------------------------------------------------------------------------
    // メンバ変数
    // --------------------------------------------------------------------------------
    public const UInt16 ID = 1001;

    public override UInt16 AttributeId { get { return ID; } }
  }
}
