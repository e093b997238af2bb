/*
 * Holds the byte and text helpers the message classes share: big-endian fixed-width numbers,
 * escaping and unescaping of reserved characters as a backslash plus two hex digits, and splitting
 * an attribute list into a dictionary.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Selnevel.PelneNex.Protocol.Slp.Utility
{
    public static class SLPHelper
    {

        [CLSCompliant(false)]
        public static byte[] CreateNumberData(uint i_number, int i_resizeLength)
        {
            // On a little-endian host, Resize keeps the low bytes, cutting or zero-padding to the
            // width: 300 in two bytes goes 2C 01 00 00, then 2C 01, then 01 2C after Reverse. A
            // value too large for the width loses its high bytes.
            byte[] retByte = BitConverter.GetBytes(i_number);

            Array.Resize<byte>(ref retByte, i_resizeLength);

            //I16 → Ut16へキャストした際に、リトルエンディアンになるため
            //ビットオブジェクトを反転させて、ビッグエンディアンにしている。
            Array.Reverse(retByte);
            return retByte;
        }


        public static string EncodeEscapeWords(string i_value)
        {
            //エンコードの順番を変えるとエスケープシーケンスの結果が
            //壊れます。(ex, \28 => %5C28)
            i_value = i_value.Replace(@"\", @"\5C");
            // Each reserved character becomes a backslash and two hex digits, such as ( to \28.
            // The comma uses a lowercase digit, \2c, which DecodeWord still reads because hex
            // parsing ignores case.
            i_value = i_value.Replace("(", @"\28");
            i_value = i_value.Replace(")", @"\29");
            i_value = i_value.Replace(",", @"\2c");
            i_value = i_value.Replace("!", @"\21");
            i_value = i_value.Replace("<", @"\3C");
            i_value = i_value.Replace("=", @"\3D");
            i_value = i_value.Replace(">", @"\3E");
            i_value = i_value.Replace("~", @"\7E");
            i_value = i_value.Replace(";", @"\3B");
            i_value = i_value.Replace("*", @"\2A");
            i_value = i_value.Replace("+", @"\2B");

            return i_value;
        }

        public static string DecodeWord(string io_value)
        {
            if (io_value == null)
            {
                throw new ArgumentNullException();
            }

            Dictionary<string, char> replaceWordDictionary = new Dictionary<string, char>();


            for (int i = 0; i < io_value.Length; i++)
            {
                // A backslash starts an escape only when two characters follow it and they parse
                // as a hex byte; otherwise it stays as text and the scan moves on.
                if (io_value.ElementAt(i).CompareTo('\\') == 0 && i + 2 < io_value.Length)
                {
                    string hex = string.Format("{0}{1}", io_value.ElementAt(i + 1), io_value.ElementAt(i + 2));

                    byte result;
                    if (byte.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out result))
                    {
                        hex = string.Format(@"\{0}", hex);
                        replaceWordDictionary[hex] = (char)result;

                        i += 2;
                    }
                }
            }

            // Each distinct escape is replaced everywhere at once: x\2cy\2cz collects one entry
            // and becomes x,y,z.
            foreach(var pair in replaceWordDictionary)
            {
                io_value = io_value.Replace(pair.Key, pair.Value.ToString());
            }


            return io_value;
        }

        /// <summary>
        ///  Attribute検索用
        /// </summary>
        public static Dictionary<string, string> GetAttrData(string i_attr)
        {
            Dictionary<string, string> retDict = new Dictionary<string, string>();
            string[] KVPairs = i_attr.Split(',');
            char[] trimword = new char[] { '(', ')' };
            foreach(string pair in KVPairs)
            {
                // Each item loses its surrounding parentheses and is split on '=': (a=1),(b=2),c
                // gives a→1, b→2 and c→empty. Only the text up to a second '=' is kept as the
                // value. Values are not unescaped, and a repeated name makes Add throw.
                string[] KV = pair.Trim(trimword).Split('=');
                if(KV.Length > 1)
                {
                    retDict.Add(KV[0], KV[1]);
                }
                else
                {
                    retDict.Add(KV[0], string.Empty);
                }
            }

            return retDict;
        }
    }
}
