/*
 * Keeps a list of one-byte IDs, each paired with a supported flag, inside whatever variable-length
 * list the subclass returns from Data. Add updates an existing ID or else appends it, so an ID
 * built through Add appears only once. IsSupport looks up one ID, and ToDictionary copies out
 * every pair. Each method reads the list fresh through Data.
 */
using System;
using System.Collections.Generic;
using Selnevel.PelneNex.Protocol.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;
using Selnevel.PelneNex.Protocol.Cpca.Data;

namespace Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Cpca.Bto
{
    /// <summary>
    /// ID が 1 バイト長で有効性を格納したリストを表すクラスです。
    /// </summary>
    public abstract class CpcaAbsAttUnsignedByteSupportList : CpcaAttribute
    {
        #region メソッド

        /// <summary>
        /// ID に対する設定有効性を取得します。
        /// </summary>
        /// <param name="i_id">ID。</param>
        /// <returns>設定の有効性を表すデータ。</returns>
        /// <exception cref="ArgumentOutOfRangeException">
        /// 指定された ID がリストに見つかりませんでした。
        /// </exception>
        public bool IsSupport(byte i_id)
        {
            // Data must be a CpcaValiableLengthList, as the 8- and 16-bit subclasses supply; any
            // other type makes this cast throw InvalidCastException.
            CpcaValiableLengthList data = (CpcaValiableLengthList)Data;
            for(int ii = 0; data.Count > ii; ++ii)
            {
                // A linear scan returns the flag of the first entry whose ID matches.
                if(i_id == ((CpcaStructUnsignedByteSupport)data[ii]).Id) return ((CpcaStructUnsignedByteSupport)data[ii]).Support;
            }
            // This is reached when no entry matches, including when the list is empty.
            throw new ArgumentOutOfRangeException();
        }


        /// <summary>
        /// IDと有効性を追加します。
        /// </summary>
        /// <param name="i_id">ID。</param>
        /// <param name="i_ready">有効性。</param>
        public void Add(byte i_id, bool i_ready)
        {
            CpcaValiableLengthList data = (CpcaValiableLengthList)Data;
            for(int ii = 0; data.Count > ii; ++ii)
            {
                // An existing ID has its flag overwritten in place, so Add(5, false) after Add(5,
                // true) leaves a single entry for 5 that reads false.
                if(i_id == ((CpcaStructUnsignedByteSupport)data[ii]).Id)
                {
                    ((CpcaStructUnsignedByteSupport)data[ii]).Support = i_ready;
                    return;
                }
            }
            // New entries are appended at the end, which keeps them in insertion order.
            CpcaStructUnsignedByteSupport struc = new CpcaStructUnsignedByteSupport();
            struc.Id = i_id;
            struc.Support = i_ready;
            data.Add(struc);
        }


        /// <summary>
        /// 有効性リストを辞書化します。
        /// </summary>
        /// <returns>キーを ID として値を対応させた辞書。</returns>
        public IDictionary<byte, bool> ToDictionary()
        {
            IDictionary<byte, bool> converted = new Dictionary<byte, bool>();
            CpcaValiableLengthList data = (CpcaValiableLengthList)Data;
            for(int index = 0; index < data.Count; ++index)
            {
                // Dictionary.Add throws ArgumentException if the list holds the same ID twice,
                // which Add alone never produces; an empty list yields an empty dictionary.
                converted.Add(((CpcaStructUnsignedByteSupport)data[index]).Id, ((CpcaStructUnsignedByteSupport)data[index]).Support);
            }
            return converted;
        }
        #endregion

    }
}
