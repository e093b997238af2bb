/*
 * Defines method 137, which takes a single unsigned-byte argument. CpcaAbsMtdUByte holds that
 * byte, which starts at 0, returns it as Data and exposes it as Value.
 */
using System;
using Selnevel.PelneNex.Protocol.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Data;
using Selnevel.PelneNex.Protocol.Cpca.Method;

namespace Selnevel.BRIDEMEX.FontManager.Cpca
{
  public class CpcaMtd00137_PdlFileValidate : CpcaAbsMtdUByte
  {
    public const UInt16 ID = 137;

    public override UInt16 MethodId
    {
      get { return ID; }
    }
  }

  public abstract class CpcaAbsMtdUByte : CpcaMethod
  {
    private readonly CpcaUnsignedByte m_data = new CpcaUnsignedByte(0);

    public override CpcaObject Data
    {
      get { return m_data; }
    }

    public byte Value
    {
      get { return m_data.Value; }
      set { m_data.Value = value; }
    }
  }
}
