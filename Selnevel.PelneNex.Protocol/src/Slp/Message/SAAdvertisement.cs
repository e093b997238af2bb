/*
 * Decodes the body of an SA advertisement into a URL, a scope list and an attribute list. Each is
 * stored as a two-byte big-endian length followed by that many UTF-8 bytes. A running offset moves
 * past each field, and checkRange runs before every read, so a short or truncated body throws
 * ArgumentOutOfRangeException instead of reading past the array.
 */
using System;
using System.Text;
using Selnevel.PelneNex.Protocol.Slp.Utility;

namespace Selnevel.PelneNex.Protocol.Slp.Message
{
    public class SAAdvertisement : ISLPMessage
    {
        /// SA Advertisement Function ID
        public const int FUNCITONID_SAADVERTISEMENT = 11;



        public SlpHeader SLPHeader { get; set; }


        public Uri URL { get; private set; }
        /// <summary>
        /// The length properties are recomputed from the stored values, in characters, not taken
        /// from the wire.
        /// </summary>
        public int URLLength { get { return URL.ToString().Length; } }


        public string ScopeList { get; private set; }
        public int ScopeListLength { get { return ScopeList.Length; } }


        public string AttrList { get; private set; }
        public int AttrListLenght { get { return AttrList.Length; } }



        #region _Constructor
        public SAAdvertisement(SlpHeader i_header, byte[] i_message)
        {
            if(i_message == null)
            {
                throw new ArgumentNullException();
            }
            SLPHeader = i_header;
            checkRange(i_message, 0, 2);
            int urLLength = BitConverter.ToInt32(new byte[] { i_message[1], i_message[0], 0, 0 }, 0);
            checkRange(i_message, 2, urLLength);
            byte[] urL = new byte[urLLength];
            Array.Copy(i_message, 2, urL, 0, urLLength);
            // The Uri constructor throws for text that is not an absolute URI.
            URL = new Uri(Encoding.UTF8.GetString(urL, 0, urL.Length));

            // The next offset skips the two length bytes plus the URL: a 10-byte URL puts the
            // scope length at offset 12.
            int posAddept = urLLength + 2;
            checkRange(i_message, posAddept, 2);
            int scopeListLength = BitConverter.ToInt32(new byte[] { i_message[posAddept + 1], i_message[posAddept], 0, 0 }, 0);
            checkRange(i_message, posAddept + 2, scopeListLength);
            byte[] scopeList = new byte[scopeListLength];
            Array.Copy(i_message, posAddept + 2, scopeList, 0, scopeListLength);
            ScopeList = Encoding.UTF8.GetString(scopeList, 0, scopeList.Length);

            posAddept = posAddept + 2 + scopeListLength;
            checkRange(i_message, posAddept, 2);
            int attrListLength = BitConverter.ToInt32(new byte[] { i_message[posAddept + 1], i_message[posAddept], 0, 0 }, 0);
            checkRange(i_message, posAddept + 2, attrListLength);
            byte[] attrList = new byte[attrListLength];
            Array.Copy(i_message, posAddept + 2, attrList, 0, attrListLength);
            AttrList = Encoding.UTF8.GetString(attrList, 0, attrList.Length);
        }
        #endregion

        private static void checkRange(byte[] i_message, int i_start, int i_count)
        {
            // Written as a subtraction so that start plus count cannot overflow int.
            if (i_start < 0 || i_count < 0 || i_message.Length - i_start < i_count)
            {
                throw new ArgumentOutOfRangeException();
            }
        }
    }
}
