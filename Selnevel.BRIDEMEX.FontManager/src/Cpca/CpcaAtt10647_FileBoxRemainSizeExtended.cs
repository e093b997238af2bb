/*
 * Declares attribute 10647 on the shared size-and-unit base; it differs from 10646 only in the ID
 * it reports.
 */
using System;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;
using Selnevel.PelneNex.Protocol.Cpca.Data;

namespace Selnevel.BRIDEMEX.FontManager.Cpca
{
  public class CpcaAtt10647_FileBoxRemainSizeExtended : CpcaAbsAttUlongSizeUnit
  {
    public const UInt16 ID = 10647;

    public override UInt16 AttributeId { get { return ID; } }
  }
}
