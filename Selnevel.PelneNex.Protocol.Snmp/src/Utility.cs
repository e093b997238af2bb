/*
 * Converts OIDs between dotted text and uint arrays, and reports failure through a bool result
 * alongside an out value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Selnevel.PelneNex.Protocol.Snmp
{
    public class Utility
    {
        /// <summary>
        /// パースに失敗した場合の戻り値として使用する
        /// </summary>
        public const uint[] PARSEFAILED_UINTARRAY = null;


        /// <summary>
        /// パースに失敗した場合の戻り値として使用する
        /// </summary>
        public const string PARSEFAILED_STRING = "";


        /// <summary>
        /// 文字列形式のOIDをuint配列に変換する
        /// </summary>
        /// <param name="i_stringOid">文字列型式＿文字系OID</param>
        /// <param name="o_uintArrayOid">uint配列型式OID</param>
        /// <returns>変換できた場合: true, 失敗した場合:false</returns>
        public static bool StringOidToUintArray(string i_stringOid, out uint[] o_uintArrayOid)
        {
            // A null or empty string fails at once with a null array.
            if (string.IsNullOrEmpty(i_stringOid))
            {
                o_uintArrayOid = null;
                return false;
            }

            var stringArray = i_stringOid.Split('.');
            o_uintArrayOid = new uint[stringArray.Length];
            for (int i = 0; i < o_uintArrayOid.Length; i++)
            {
                uint temp;
                // uint.TryParse rejects empty pieces, negative numbers and values above
                // 4294967295, so "1..3", ".1.3" and "1.3." all fail.
                if (uint.TryParse(stringArray[i], out temp))
                {
                    o_uintArrayOid[i] = temp;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// uint配列型式のOIDを文字列に変換する
        /// </summary>
        /// <param name="i_uintArrayOid">uint配列型式OID</param>
        /// <param name="o_stringOid">文字列型式の文字系OID</param>
        /// <returns>変換できた場合: true, 失敗した場合:false</returns>
        public static bool UintArrayToOidString(uint[] i_uintArrayOid, out string o_stringOid)
        {
            // Null and empty arrays both fail with an empty string, and any non-empty array yields
            // at least one number, so an empty result always comes with false.
            if (i_uintArrayOid == null)
            {
                o_stringOid = PARSEFAILED_STRING;
                return false;
            }

            if (i_uintArrayOid.Length == 0)
            {
                o_stringOid = PARSEFAILED_STRING;
                return false;
            }


            System.Text.StringBuilder tempStringBuiler = new StringBuilder();
            for (int i = 0; i < i_uintArrayOid.Length; i++)
            {
                tempStringBuiler.Append(i_uintArrayOid[i].ToString());
                // A dot follows every number and the trailing one is removed afterwards; for
                // example {1, 3, 6} builds "1.3.6." and ends as "1.3.6".
                tempStringBuiler.Append(".");
            }
            tempStringBuiler.Remove(tempStringBuiler.ToString().Length - 1, 1);
            o_stringOid = tempStringBuiler.ToString();
            return true;
        }
    }
}
