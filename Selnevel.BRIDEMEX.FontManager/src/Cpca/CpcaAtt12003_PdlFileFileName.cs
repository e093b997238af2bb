/*
 * Declares attribute 12003 as a string with code set, reusing the CpcaString8CodeSet variant.
 */
using Selnevel.PelneNex.Protocol.Cpca;

namespace Selnevel.BRIDEMEX.FontManager.Cpca
{
  public class CpcaAtt12003_PdlFileFileName : CpcaAbsAttString8CodeSet
  {
    public const ushort ID = 12003;

    public override ushort AttributeId { get { return ID; } }
  }
}
