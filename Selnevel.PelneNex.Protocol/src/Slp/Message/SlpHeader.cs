/*
 * Encodes and decodes the SLP header that starts every message. The header holds the version,
 * function ID, a three-byte total length, two flag bytes, a three-byte next-extension offset, a
 * two-byte XID and a two-byte language-tag length, followed by the UTF-8 tag. One constructor
 * parses these fields from received bytes. The other fills them for an outgoing message, after
 * which EncodeHeader writes them out with a total length computed from the body size the caller
 * passes. GetSlpMessage uses the same offsets to cut the body out of a received packet for the
 * message classes.
 */
using System;
using System.Collections;
using System.Linq;
using System.IO;
using System.Text;
using Selnevel.PelneNex.Protocol.Slp.Utility;

namespace Selnevel.PelneNex.Protocol.Slp.Message
{
    public class SlpHeader
    {
        #region _Enum
        private const int SLP_VERSION           = 2;

        #endregion

        #region _FieldLength
        
        private const int SIZE_MESSAGELENGTH    = 3;
        private const int SIZE_OFR_RESERVED     = 2;
        private const int SIZE_NEXTEXTOFFSET    = 3;
        private const int SIZE_XID              = 2;
        private const int SIZE_LANGUAGETAG      = 2;    
        /// <summary>
        /// Fourteen is the byte count of all fields before the language tag, so the tag starts at
        /// this offset.
        /// </summary>
        private const int SIZE_FIXEDVALUE       = 14;
        #endregion


        #region _BitPosition
            /// <summary>
            /// BitArray numbers bits from the least significant, so index 7 is the high bit 0x80 of
            /// the flag byte, 6 is 0x40 and 5 is 0x20.
            /// </summary>
            private const int OFR_BITINDEX_OVERFLOW       = 7;
            private const int OFR_BITINDEX_FRESH          = 6;
            private const int OFR_BITINDEX_REQUESTMCAST   = 5;
        #endregion


        #region _Offset
        private const int INDEX_VERSION = 0;
        private const int INDEX_FUNCTIONID = 1;

        private const int INDEX_MESSAGELENGTH_FIRSTBYTE = 2;
        private const int INDEX_MESSAGELENGTH_SECONDBYTE = 3;
        private const int INDEX_MESSAGELENGTH_THIRDBYTE = 4;

        private const int INDEX_OFR = 5;

        private const int INDEX_NEXTEXTOFFSET_FIRSTBYTE = 7;
        private const int INDEX_NEXTEXTOFFSET_SECONDBYTE = 8;
        private const int INDEX_NEXTEXTOFFSET_THIRDBYTE = 9;

        private const int INDEX_XID_FIRSTBYTE = 10;
        private const int INDEX_XID_SECONDBYTE = 11;

        private const int INDEX_TAGLENGTH_FIRSTBYTE = 12;
        private const int INDEX_TAGLENGTH_SECONDBYTE = 13;
        #endregion


        #region Constructor
        //Decode
        public SlpHeader(byte[] i_message)
        {
            if(i_message == null)
            {
                throw new ArgumentNullException();
            }

            // Only the fixed part is checked here; the tag length is checked again once it has
            // been read.
            if(i_message.Length < SIZE_FIXEDVALUE)
            {
                throw new ArgumentOutOfRangeException();
            }

            Version = i_message[INDEX_VERSION];
            FunctionID = i_message[INDEX_FUNCTIONID];
            

            // The three length bytes are reversed and padded with a zero high byte, so
            // BitConverter reads the big-endian value on a little-endian host: 00 00 24 gives 36.
            byte[] packetlength = new byte[] { i_message[INDEX_MESSAGELENGTH_THIRDBYTE],
                                               i_message[INDEX_MESSAGELENGTH_SECONDBYTE],
                                               i_message[INDEX_MESSAGELENGTH_FIRSTBYTE], 0 };

            Length = BitConverter.ToInt32(packetlength, 0);


            // Only the first flag byte is read; the second, reserved byte at offset 6 is skipped.
            BitArray flagBits = new BitArray(new byte[] { i_message[INDEX_OFR] });
            Overflow            = flagBits.Get(OFR_BITINDEX_OVERFLOW);
            Fresh               = flagBits.Get(OFR_BITINDEX_FRESH);
            RequestMulticast    = flagBits.Get(OFR_BITINDEX_REQUESTMCAST);


            byte[] extOffSet = new byte[] { i_message[INDEX_NEXTEXTOFFSET_THIRDBYTE],
                                            i_message[INDEX_NEXTEXTOFFSET_SECONDBYTE],
                                            i_message[INDEX_NEXTEXTOFFSET_FIRSTBYTE], 0 };
            NextExtOffset = BitConverter.ToUInt32(extOffSet, 0);


            byte[] xidBytes = new byte[] { i_message[INDEX_XID_SECONDBYTE],
                                            i_message[INDEX_XID_FIRSTBYTE] };
            XID = BitConverter.ToUInt16(xidBytes, 0);


            ushort languageTagLength = BitConverter.ToUInt16(new byte[] { i_message[INDEX_TAGLENGTH_SECONDBYTE], 
                                                                          i_message[INDEX_TAGLENGTH_FIRSTBYTE] }, 0);
            // A declared tag longer than the bytes after the fixed part throws instead of copying
            // past the end.
            if(i_message.Length - SIZE_FIXEDVALUE < languageTagLength)
            {
                throw new ArgumentOutOfRangeException();
            }
            byte[] languageTagBytes = new byte[languageTagLength];
            Array.Copy(i_message, SIZE_FIXEDVALUE, languageTagBytes, 0, languageTagLength);
            LanguageTag = Encoding.UTF8.GetString(languageTagBytes, 0, languageTagBytes.Length);
        }

        //Encode
        public SlpHeader(string i_languageTag, byte i_functionId, bool i_bMulticast)
        {
            // The tag length must fit the two-byte length field.
            if(65535 < i_languageTag.Length)
            {
                throw new ArgumentOutOfRangeException();
            }
            
            Version = SLP_VERSION;
            FunctionID = i_functionId;
            LanguageTag = i_languageTag; 
            
            var ran = new Random();
            // Random.Next(65535) returns 0 to 65534. Overflow, Fresh, NextExtOffset and Length
            // keep their defaults of false and zero.
            XID = (ushort)ran.Next(65535);

            RequestMulticast = i_bMulticast;

        }
        #endregion
        
        #region Method
        [CLSCompliant(false)]
        public byte[] EncodeHeader(uint i_functionMesLength)
        {

            var builder = new MemoryStream();
            builder.WriteByte(Version);

            builder.WriteByte(FunctionID);

            // The length written covers the whole message: tag "en" and a 20-byte body give 14 + 2
            // + 20 = 36, written as 00 00 24.
            byte[] length = SLPHelper.CreateNumberData(calcMesSize(i_functionMesLength), SIZE_MESSAGELENGTH);
            builder.Write(length, 0, length.Length);

            // flags & reserved
            BitArray flagBit = new BitArray(16);
            // A 16-bit array covers both flag bytes. Bits 7, 6 and 5 land in the first byte and
            // the second stays zero, so a multicast request writes 20 00.
            flagBit.Set(OFR_BITINDEX_OVERFLOW, Overflow);
            flagBit.Set(OFR_BITINDEX_FRESH, Fresh);
            flagBit.Set(OFR_BITINDEX_REQUESTMCAST, RequestMulticast);

            Array Sarray = Array.CreateInstance(typeof(Byte), SIZE_OFR_RESERVED);
            flagBit.CopyTo(Sarray, 0);

            for (int i = 0; i < Sarray.Length; i++)
            {
                builder.WriteByte((byte)Sarray.GetValue(i));
            }

            byte[] extOffsetNum = SLPHelper.CreateNumberData(NextExtOffset, SIZE_NEXTEXTOFFSET);
            builder.Write(extOffsetNum, 0 , extOffsetNum.Length);

            // XID
            byte[] xidNum = SLPHelper.CreateNumberData(XID, SIZE_XID);
            builder.Write(xidNum, 0, xidNum.Length);

            // LangTagLen
            byte[] tagLen = SLPHelper.CreateNumberData((uint)LanguageTag.Length, SIZE_LANGUAGETAG);
            builder.Write(tagLen, 0, tagLen.Length);

            // LangTag
            byte[] tag = Encoding.UTF8.GetBytes(LanguageTag.ToString());
            builder.Write(tag, 0, tag.Length);

            builder.Close();

            return builder.ToArray();
        }

        public static byte[] GetSlpMessage(byte[] i_packet)
        {
            if(i_packet == null)
            {
                throw new ArgumentNullException();
            }

            if(i_packet.Length < SIZE_FIXEDVALUE)
            {
                throw new ArgumentOutOfRangeException();
            }

            // The declared total length is taken from the packet itself, so any bytes past it are
            // ignored.
            int packetLength = BitConverter.ToInt32(new byte[]{ i_packet[INDEX_MESSAGELENGTH_THIRDBYTE], 
                                                                i_packet[INDEX_MESSAGELENGTH_SECONDBYTE],
                                                                i_packet[INDEX_MESSAGELENGTH_FIRSTBYTE], 0 }, 0);

            int languageTagLength = BitConverter.ToInt32(new byte[]{i_packet[INDEX_TAGLENGTH_SECONDBYTE], 
                                                                    i_packet[INDEX_TAGLENGTH_FIRSTBYTE],0,0}, 0);

            
            // The body starts after the fixed part and the tag: a total of 36 with a two-byte tag
            // gives start 16 and a 20-byte body.
            int slpMessageStartIndex = SIZE_FIXEDVALUE + languageTagLength;
            int slpMessageLength = packetLength - slpMessageStartIndex;
            
            // Throws when the declared total is shorter than header plus tag, or longer than the
            // received buffer.
            if(slpMessageLength < 0 || i_packet.Length < packetLength)
            {
                throw new ArgumentOutOfRangeException();
            }
           
            byte[] slpMessage = new byte[slpMessageLength];
            Array.Copy(i_packet, slpMessageStartIndex, slpMessage, 0, slpMessageLength);

            return slpMessage;
        }

        private uint calcMesSize(uint i_functionMesLength)
        {
                // The sum is taken in long before the cast back to uint.
                return (uint)((long)SIZE_FIXEDVALUE + LanguageTag.Length + i_functionMesLength);
        }

        private byte[] resizeNumberData(uint i_number, int i_resizeLength)
        {
            // Unlike SLPHelper.CreateNumberData, this keeps host byte order: the bytes are only
            // cut or zero-padded to the length, not reversed.
            byte[] retByte = BitConverter.GetBytes(i_number);

            Array.Resize<byte>(ref retByte, i_resizeLength);
            return retByte;

        }
        #endregion


        #region Properties

        //m_version
        public byte Version { get; 
                            private set; }

        //m_function
        public byte FunctionID { get; 
                                 private set; }

        //m_length
        public int Length { private set; 
                            // Set only by the decoding constructor; an outgoing header computes
                            // its length in EncodeHeader instead.
                            get; }
        //mV_flag
        public bool Overflow { private set; 
                               get; }
        //mF_flag
        public bool Fresh { private set; 
                            get; }
        //mR_flag
        public bool RequestMulticast { private set; 
                                      get; }
       

        [CLSCompliant(false)]
        public uint NextExtOffset { private set; 
                                    // Set only when decoding, so a header built for sending writes
                                    // zero here.
                                    get; }
        [CLSCompliant(false)]
        public ushort XID { private set; 
                            get; }

        //m_languageTag
        public string LanguageTag { private set; 
                                    get; }
        #endregion
    }
}
