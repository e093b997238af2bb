/*
 * Declares attribute 12006 on the size-and-unit base, so it carries a 32-bit size and a unit byte.
 */
using System;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;
using Selnevel.PelneNex.Protocol.Cpca.Method;

namespace Selnevel.BRIDEMEX.FontManager.Cpca
{
  public class CpcaAtt12006_PdlFileSize : CpcaAbsAttUlongSizeUnit
  {
    public const UInt16 ID = 12006;

    public override UInt16 AttributeId { get { return ID; } }
  }
}
