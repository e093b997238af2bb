/*
 * Represents attribute 12009 as a CpcaList16 of records, each pairing a format byte with a 32-bit
 * file-box value. The abstract base owns the list and exposes Add, Count and a typed indexer. The
 * attribute class supplies only the ID.
 */
using System;
using System.Collections.Generic;
using Selnevel.PelneNex.Protocol.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;
using Selnevel.PelneNex.Protocol.Cpca.Data;

namespace Selnevel.BRIDEMEX.FontManager.Cpca
{
  public class CpcaAtt12009_PdlFileRootFileBox : CpcaAbsAttPdlFileRootList16
  {
    public const UInt16 ID = 12009;

    public override UInt16 AttributeId { get { return ID; } }
  }

  public abstract class CpcaAbsAttPdlFileRootList16 : CpcaAttribute
  {
    private readonly CpcaList16 m_data = new CpcaList16(typeof(CpcaStructPdlFileRoot));

    public void Add(CpcaStructPdlFileRoot i_addData)
    {
      m_data.Add(i_addData);
    }

    public override CpcaObject Data
    {
      get { return m_data; }
    }

    public Int32 Count
    {
      get { return m_data.Count; }
    }

    public CpcaStructPdlFileRoot this[Int32 i_index]
    {
      // Casts the stored entry back to CpcaStructPdlFileRoot; an entry of another type raises
      // InvalidCastException.
      get { return (CpcaStructPdlFileRoot)m_data[i_index]; }
      set { m_data[i_index] = value; }
    }
  }

  public class CpcaStructPdlFileRoot : CpcaStructure
  {
    public const String FORMAT = "Format";

    public const String FILEBOX = "FileBox";

    public Byte Format
    {
      get { return ((CpcaUnsignedByte)this[FORMAT]).Value; }
      set { ((CpcaUnsignedByte)this[FORMAT]).Value = value; }
    }

    public UInt32 FileBox
    {
      get { return ((CpcaUnsignedLong)this[FILEBOX]).Value; }
      set { ((CpcaUnsignedLong)this[FILEBOX]).Value = value; }
    }

    protected override IList<string> Names
    {
      get { return m_names; }
    }

    protected override IList<CpcaObject> Objects
    {
      get { return m_objects; }
    }

    private readonly CpcaObject[] m_objects = new CpcaObject[]
    {
      new CpcaUnsignedByte(),
      new CpcaUnsignedLong(),
    };

    /// <summary>
    /// FORMAT matches the byte object and FILEBOX the long object; the order here and in m_objects
    /// must agree.
    /// </summary>
    private static readonly String[] m_names = new String[]
    {
      FORMAT,
      FILEBOX,
    };
  }
}
