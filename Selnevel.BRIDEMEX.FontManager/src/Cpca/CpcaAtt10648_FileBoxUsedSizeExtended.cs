/*
 * Declares attribute 10648, another size-and-unit attribute that inherits everything except its
 * ID.
 */
using System;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;
using Selnevel.PelneNex.Protocol.Cpca.Data;

namespace Selnevel.BRIDEMEX.FontManager.Cpca
{
  public class CpcaAtt10648_FileBoxUsedSizeExtended : CpcaAbsAttUlongSizeUnit
  {
    public const UInt16 ID = 10648;

    public override UInt16 AttributeId { get { return ID; } }
  }
}
