/*
 * Defines the string-with-code-set structure as a code-set number named Code followed by a string
 * named String. The base class cannot be created directly and has no member objects of its own.
 * CpcaString8CodeSet and CpcaString16CodeSet each supply the pair, differing only in the string
 * object. A decode handler, codeSetDecodeHandler, is registered against the Code member.
 */
using System;
using System.Collections.Generic;
using Selnevel.PelneNex.Protocol.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Data;

namespace Selnevel.BRIDEMEX.FontManager.Cpca
{
  public partial class CpcaStructStringCodeSet : CpcaStructure
  {
    public const String CODE = "Code";
    public const String STRING = "String";

    protected override IList<string> Names { get { return m_names; } }

    /// <summary>
    /// Throws so the base is never used without a subclass providing the objects; both subclasses
    /// override it.
    /// </summary>
    protected override IList<CpcaObject> Objects { get { throw new InvalidOperationException(); } }

    protected CpcaStructStringCodeSet() 
    {
    }

    protected override IDictionary<string, MemberDecodedHandler> DecodeHandlers
    {
      get { return m_handlers; }
    }

    public UInt16 Code
    {
      get { return ((CpcaUnsignedShort)this[CODE]).Value; }
      set { ((CpcaUnsignedShort)this[CODE]).Value = value; }
    }

    private static readonly String[] m_names = new String[] 
    {
      CODE, STRING, 
    };

    private static Dictionary<string, MemberDecodedHandler> InitHandlers()
    {
      return new Dictionary<string, MemberDecodedHandler>
      {
        { CODE, codeSetDecodeHandler },
      };
    }
    /// <summary>
    /// Static and built once, so every instance shares the same handler table.
    /// </summary>
    private static Dictionary<string, MemberDecodedHandler> m_handlers = InitHandlers();
  }

  public class CpcaString8CodeSet : CpcaStructStringCodeSet
  {
    protected override IList<CpcaObject> Objects { get { return m_objects; } }

    private readonly CpcaObject[] m_objects = new CpcaObject[] 
    {
      new CpcaUnsignedShort(),
      new CpcaString8(),
    };

    public CpcaString8CodeSet() : base()
    {
    }
  }

  public class CpcaString16CodeSet : CpcaStructStringCodeSet
  {
    protected override IList<CpcaObject> Objects { get { return m_objects; } }

    private readonly CpcaObject[] m_objects = new CpcaObject[] 
    {
      new CpcaUnsignedShort(),
      new CpcaString16(),
    };

    public CpcaString16CodeSet() : base()
    {
    }
  }
}
