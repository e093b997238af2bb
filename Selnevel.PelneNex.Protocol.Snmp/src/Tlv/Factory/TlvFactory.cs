/*
 * Decodes BER-style tag, length and value bytes into ITlvComponent objects. Create reads the first
 * element's tag and length to find how many bytes it spans and hands exactly that span to
 * CreateList. CreateList walks a span element by element, picks a class by tag and gives it the
 * value bytes. Constructed classes such as Sequence and the PDU classes call CreateList on their
 * own value bytes, so decoding descends the tree recursively. Only one-byte tags are accepted,
 * lengths may be short or long form, and unknown tags become NotSupported elements.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Selnevel.PelneNex.Protocol.Snmp.Tlv.Factory
{
    /// <summary>
    /// Decoding Byte[] variable to Object[] and vice versa
    /// </summary>
    public class TlvFactory
    {
        /// <summary>
        /// TlvBitConverter has no fields, so one instance serves every call.
        /// </summary>
        private Utility.TlvBitConverter tlvBitConverter = new Utility.TlvBitConverter();

        /// <summary>
        /// Convert from byte[] to ITlvComponent.
        /// </summary>
        /// <param name="i_message">message</param>
        /// <returns>decoded ITlvComponent</returns>
        public ITlvComponent Create(byte[] i_message)
        {
            Byte[] l_messageBinary = i_message;
            UInt32 l_tagLength;
            // Only the tag field length is used here, and it is always 1.
            TagIdToUInt32(i_message, 0, out l_tagLength);
            if (l_messageBinary.Length < l_tagLength)
            {
                throw new System.IndexOutOfRangeException();
            }
            UInt32 l_lengthLength;
            UInt32 l_valueLength = LengthToUInt32(l_messageBinary, l_tagLength, out l_lengthLength);
            // Example: 30 03 02 01 05 has a 1-byte tag, a 1-byte length holding 3 and 3 value
            // bytes, 5 in all; any bytes after these are not decoded.
            UInt32 l_messageLength = l_tagLength + l_lengthLength + l_valueLength;
            if (l_messageBinary.Length < l_messageLength)
            {
                throw new System.IndexOutOfRangeException();
            }
            IList<ITlvComponent> l_list = CreateList(i_message, 0, l_messageLength);

            // Requires exactly one top-level element in the span.
            if (l_list.Count != 1)
            {
                throw new InvalidDataException();
            }

            return l_list[0];
        }


       /// <summary>
        /// Convert from byte[] to tagId as UInt32.
        /// </summary>
        /// <param name="i_target">target byte array</param>
        /// <param name="i_offset">offset of target</param>
        /// <param name="o_tagLength">length of field in byte</param>
        /// <returns></returns>
        public UInt32 TagIdToUInt32(byte[] i_target, UInt32 i_offset, out UInt32 o_tagLength)
        {
            // Low five bits all set marks the multi-byte tag form, as in 0x1F or 0x9F, and that
            // form is refused with InvalidDataException.
            if (31 == (0b00011111 & i_target[i_offset]))
            {
                throw new System.IO.InvalidDataException();
            }
            else
            {
                o_tagLength = 1;
                // The whole byte, class and constructed bits included, is returned and matched
                // against Constants.TagId in CreateList.
                return tlvBitConverter.ToUInt32(i_target, i_offset, 1);
            }
        }
      
        /// <summary>
        /// Convert from byte[] to lengthId as UInt32.
        /// </summary>
        /// <param name="i_target">target byte array</param>
        /// <param name="i_offset">offset of target</param>
        /// <param name="o_lengthFieldTotalLength">length of length field</param>
        /// <returns></returns>
        public UInt32 LengthToUInt32(byte[] i_target, UInt32 i_offset, out UInt32 o_lengthFieldTotalLength)
        {
            // High bit clear is the short form: the byte itself is the length, 0 to 127.
            if (tlvBitConverter.IsPositiveValue(i_target, i_offset))
            {
                o_lengthFieldTotalLength = 1;
                return tlvBitConverter.ToUInt32(i_target, i_offset, 1);
            }
            else
            {
                Byte[] l_tmpBytes = new Byte[1];
                // Long form: the low seven bits count the length bytes that follow. For 82 01 F4
                // that gives 2 following bytes, length 0x01F4 = 500 and a field length of 3.
                l_tmpBytes[0] = (byte)(i_target[i_offset] & 0b01111111);
                // For 0x80 the count is 0; the converter then yields 0 for the length, so the
                // field is 1 byte long with length 0.
                UInt32 l_lengthBinaryLength = tlvBitConverter.ToUInt32(l_tmpBytes, 0, 1);
                o_lengthFieldTotalLength = l_lengthBinaryLength + 1;
                // A length that needs more than four significant bytes makes the converter throw
                // OverflowException.
                return tlvBitConverter.ToUInt32(i_target, i_offset + 1, l_lengthBinaryLength);
            }
        }

        /// <summary>
        /// Convert from byte[] to List of ITlvComponent.
        /// </summary>
        /// <param name="i_message">message</param>
        /// <param name="i_messageOffset">message offset for target</param>
        /// <param name="i_messageLength">length to be decoded.</param>
        /// <returns>List of ITlvComponent</returns>
        internal IList<ITlvComponent> CreateList(Byte[] i_message, UInt32 i_messageOffset, UInt32 i_messageLength)
        {
            List<ITlvComponent> l_returnValue = new List<ITlvComponent>();

            UInt32 l_index;
            UInt32 l_decodedLength = 0;
            // l_decodedLength is relative to i_messageOffset and grows by the tag, length and
            // value of each element until the span is used up; a zero-length span returns an empty
            // list.
            while (l_decodedLength < i_messageLength)
            {
                UInt32 l_tagId = TagIdToUInt32(i_message, i_messageOffset + l_decodedLength, out l_index);
                l_decodedLength += l_index;
                // A tag field running past the span is refused before its length is read.
                if (i_messageLength < l_decodedLength)
                {
                    throw new IndexOutOfRangeException();
                }
                UInt32 l_valueLength = LengthToUInt32(i_message, i_messageOffset + l_decodedLength, out l_index);
                l_decodedLength += l_index;
                // This keeps l_decodedLength at most i_messageLength, so the unsigned subtraction
                // in the next test cannot wrap.
                if (i_messageLength < l_decodedLength)
                {
                    throw new IndexOutOfRangeException();
                }
                // Compares the bytes left with the value length: with a span of 10, 2 bytes
                // decoded and a value length of 9, only 8 bytes are left, so it throws.
                if (i_messageLength - l_decodedLength < l_valueLength)
                {
                    throw new IndexOutOfRangeException();
                }

                // Each constructor gets the whole message, the absolute offset of the value and
                // its length; it never sees the tag or length bytes.
                switch (l_tagId)
                {
                    case (UInt32)Constants.TagId.INTEGER:
                        l_returnValue.Add(new Integer(i_message, i_messageOffset + l_decodedLength, l_valueLength));
                        break;

                    case (UInt32)Constants.TagId.OCTETSTRING:
                        l_returnValue.Add(new OctetString(i_message, i_messageOffset + l_decodedLength, l_valueLength));
                        break;

                    case (UInt32)Constants.TagId.NULL:
                        l_returnValue.Add(new Null(i_message, i_messageOffset + l_decodedLength, l_valueLength));
                        break;

                    case (UInt32)Constants.TagId.OBJECTIDENTIFIRE:
                        l_returnValue.Add(new ObjectIdentifier(i_message, i_messageOffset + l_decodedLength, l_valueLength));
                        break;

                    case (UInt32)Constants.TagId.IPADDRESS:
                        l_returnValue.Add(new IpAddress(i_message, i_messageOffset + l_decodedLength, l_valueLength));
                        break;

                    case (UInt32)Constants.TagId.COUNTER32:
                        l_returnValue.Add(new Counter32(i_message, i_messageOffset + l_decodedLength, l_valueLength));
                        break;

                    case (UInt32)Constants.TagId.GAUGE32:
                        l_returnValue.Add(new Gauge32(i_message, i_messageOffset + l_decodedLength, l_valueLength));
                        break;

                    case (UInt32)Constants.TagId.TIMETICKS:
                        l_returnValue.Add(new TimeTicks(i_message, i_messageOffset + l_decodedLength, l_valueLength));
                        break;

                    case (UInt32)Constants.TagId.OPAQUE:
                        l_returnValue.Add(new Opaque(i_message, i_messageOffset + l_decodedLength, l_valueLength));
                        break;

                    case (UInt32)Constants.TagId.COUNTER64:
                        l_returnValue.Add(new Counter64(i_message, i_messageOffset + l_decodedLength, l_valueLength));
                        break;

                    // Sequence, like TrapPdu, SetRequestPdu, ReportPdu and SNMPv2TrapPdu, calls
                    // CreateList on its value bytes, so decoding recurses as deep as the data
                    // nests.
                    case (UInt32)Constants.TagId.SEQUENCE:
                        l_returnValue.Add(new Sequence(i_message, i_messageOffset + l_decodedLength, l_valueLength));
                        break;

                    case (UInt32)Constants.TagId.GETREQUESTPDU:
                        l_returnValue.Add(new GetRequestPdu(i_message, i_messageOffset + l_decodedLength, l_valueLength));
                        break;

                    case (UInt32)Constants.TagId.GETNEXTREQUESTPDU:
                        l_returnValue.Add(new GetNextRequestPdu(i_message, i_messageOffset + l_decodedLength, l_valueLength));
                        break;

                    case (UInt32)Constants.TagId.GETRESPONSEPDU:
                        l_returnValue.Add(new GetResponsePdu(i_message, i_messageOffset + l_decodedLength, l_valueLength));
                        break;

                    case (UInt32)Constants.TagId.SETREQUESTPDU:
                        l_returnValue.Add(new SetRequestPdu(i_message, i_messageOffset + l_decodedLength, l_valueLength));
                        break;

                    case (UInt32)Constants.TagId.TRAPPDU:
                        l_returnValue.Add(new TrapPdu(i_message, i_messageOffset + l_decodedLength, l_valueLength));
                        break;

                    case (UInt32)Constants.TagId.GETBULKREQUESTPDU:
                        l_returnValue.Add(new GetBulkPdu(i_message, i_messageOffset + l_decodedLength, l_valueLength));
                        break;

                    case (UInt32)Constants.TagId.INFORMREQUESTPDU:
                        l_returnValue.Add(new InformRequestPdu(i_message, i_messageOffset + l_decodedLength, l_valueLength));
                        break;

                    case (UInt32)Constants.TagId.SNMPV2TRAPPDU:
                        l_returnValue.Add(new SNMPv2TrapPdu(i_message, i_messageOffset + l_decodedLength, l_valueLength));
                        break;

                    case (UInt32)Constants.TagId.REPORTPDU:
                        l_returnValue.Add(new ReportPdu(i_message, i_messageOffset + l_decodedLength, l_valueLength));
                        break;

                    case (UInt32)Constants.TagId.NOSUCHOBJECT:
                        l_returnValue.Add(new NoSuchObject(i_message, i_messageOffset + l_decodedLength, l_valueLength));
                        break;

                    case (UInt32)Constants.TagId.NOSUCHINSTANCE:
                        l_returnValue.Add(new NoSuchInstance(i_message, i_messageOffset + l_decodedLength, l_valueLength));
                        break;

                    case (UInt32)Constants.TagId.ENDOFMIBVIEW:
                        l_returnValue.Add(new EndOfMibView(i_message, i_messageOffset + l_decodedLength, l_valueLength));
                        break;

                    // Unknown tags are kept as NotSupported elements, so the rest of the span
                    // still decodes.
                    default:
                        l_returnValue.Add(new NotSupported(i_message, i_messageOffset + l_decodedLength, l_valueLength));
                        break;
                }
                // Moves past the value to the next element's tag.
                l_decodedLength += l_valueLength;
            }
            return l_returnValue;
        }


    }
}
