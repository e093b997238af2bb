using System;
using System.IO;
using System.Linq;

namespace Selnevel.PelneNex.Protocol.Snmp.Tlv.Utility
{
    /// <summary>
    /// This class is for converting integer from any C# type to any byte[] and vice versa.
    /// </summary>
    public class TlvBitConverter
    {
       /// <summary>
        /// Convert from byte[] value to Integer.
        /// </summary>
        /// <param name="i_target">Target convert value</param>
        /// <param name="i_offset">start position we want.</param>
        /// <param name="i_count">length</param>
        /// <returns>Converted value</returns>
        public Int32 ToInt32(Byte[] i_target, UInt32 i_offset, UInt32 i_count)
        {
            // Truncate unused Bytes.
            Byte[] l_truncatedBytes = TruncateSignedBytes(i_target, i_offset, i_count);
            // Reads a big-endian two's-complement value. Redundant 00/FF sign bytes are dropped
            // first, so a 5-byte 00 00 00 00 7F still fits in four bytes.
            Byte[] l_convertedBytes = new byte[sizeof(Int32)];

            // check conditions
            if (l_truncatedBytes.Length < 1)
            {
                throw new InvalidDataException();
            }

            if (sizeof(Int32) < l_truncatedBytes.Length)
            {
                throw new OverflowException();
            }

            // Fill in dummy bytes
            Byte l_dummyByte;
            // The truncated first byte's top bit decides the fill. 80 gives FF FF FF 80 = -128,
            // and FF 7F gives -129.
            if (true == IsPositiveValue(l_truncatedBytes, 0))
            {
                l_dummyByte = 0b00000000;
            }
            else
            {
                l_dummyByte = 0b11111111;
            }

            for (UInt32 l_dataIndex = 0; l_dataIndex < sizeof(Int32); ++l_dataIndex)
            {
                l_convertedBytes[l_dataIndex] = l_dummyByte;
            }
            for (UInt32 l_dataIndex = 0; l_dataIndex < l_truncatedBytes.Length; ++l_dataIndex)
            {
                // Right-aligns the truncated bytes into the four-byte buffer.
                l_convertedBytes[sizeof(Int32) - 1 - l_dataIndex] = l_truncatedBytes[l_truncatedBytes.Length - 1 - l_dataIndex];
            }

            // Convert from Big endian to Little endian if this device is Little endian.
            if (BitConverter.IsLittleEndian == true)
            {
                // BitConverter reads in host order, so the big-endian buffer is reversed on
                // little-endian machines.
                Array.Reverse(l_convertedBytes);
            }
            return BitConverter.ToInt32(l_convertedBytes, 0);
        }


        /// <summary>
        /// Convert from byte[] value to UInt32 value.
        /// </summary>
        /// <param name="i_target">Target convert value</param>
        /// <param name="i_offset">start position we want.</param>
        /// <param name="i_count">length</param>
        /// <returns>Converted value</returns>
        public UInt32 ToUInt32(Byte[] i_target, UInt32 i_offset, UInt32 i_count)
        {
            // Truncate unused Bytes.
            Byte[] l_truncatedBytes = TruncateUnsignedBytes(i_target, i_offset, i_count);
            // A 00 is prefixed before truncation, so FF FF FF FF stays 00 FF FF FF FF. That is why
            // five bytes can still be a valid UInt32.
            Byte[] l_convertedBytes = new byte[sizeof(UInt32)];

            // check conditions
            if (l_truncatedBytes.Length < 1)
            {
                throw new InvalidDataException();
            }

            if (5 < l_truncatedBytes.Length)
            {
                throw new OverflowException();
            }

            // We must care about dummy bytes
            if (l_truncatedBytes.Length == 5)
            {
                // Last 32bits data CAN be over max value.
                if (l_truncatedBytes[0] == 0)
                {
                    // Skips the 00 pad byte and copies the four value bytes.
                    for (UInt32 l_dataIndex = 0; l_dataIndex < sizeof(UInt32); ++l_dataIndex)
                    {
                        l_convertedBytes[l_dataIndex] = l_truncatedBytes[l_dataIndex + 1];
                    }
                }
                else
                {
                    // A five-byte result led by a nonzero byte is over 32 bits. 01 00 00 00 00
                    // (2^32) ends here.
                    throw new OverflowException();
                }

            }
            else
            {
                // Fill in dummy bytes
                Byte l_dummyBit = 0b00000000;

                for (UInt32 l_dataIndex = 0; l_dataIndex < sizeof(UInt32); ++l_dataIndex)
                {
                    l_convertedBytes[l_dataIndex] = l_dummyBit;
                }
                for (UInt32 l_dataIndex = 0; l_dataIndex < l_truncatedBytes.Length; ++l_dataIndex)
                {
                    l_convertedBytes[sizeof(UInt32) - 1 - l_dataIndex] = l_truncatedBytes[l_truncatedBytes.Length - 1 - l_dataIndex];
                }
            }
            // Convert from Big endian to Little endian if this device is Little endian.
            if (BitConverter.IsLittleEndian == true)
            {
                Array.Reverse(l_convertedBytes);
            }

            return BitConverter.ToUInt32(l_convertedBytes, 0);
        }


        /// <summary>
        /// Convert from byte[] value to UInt64 value.
        /// </summary>
        /// <param name="i_target">Target convert value</param>
        /// <param name="i_offset">start position we want.</param>
        /// <param name="i_count">length</param>
        /// <returns>Converted value</returns>
        public UInt64 ToUInt64(Byte[] i_target, UInt32 i_offset, UInt32 i_count)
        {
            // Truncate unused Bytes.
            Byte[] l_truncatedBytes = TruncateUnsignedBytes(i_target, i_offset, i_count);
            // Same rule as ToUInt32 with eight bytes: up to nine bytes are accepted after
            // truncation when the first is the 00 pad.
            Byte[] l_convertedBytes = new byte[sizeof(UInt64)];

            // check conditions
            if (l_truncatedBytes.Length < 1)
            {
                throw new InvalidDataException();
            }

            if (9 < l_truncatedBytes.Length)
            {
                throw new OverflowException();
            }
            
            // We must care about dummy bytes
            if (l_truncatedBytes.Length == 9)
            {
                // Last 64bits data CAN be over signed max value.
                if (l_truncatedBytes[0] == 0)
                {
                    for (UInt32 l_dataIndex = 0; l_dataIndex < sizeof(UInt64); ++l_dataIndex)
                    {
                        l_convertedBytes[l_dataIndex] = l_truncatedBytes[l_dataIndex + 1];
                    }
                }
                else
                {
                    // A nonzero first byte of nine means the value needs more than 64 bits.
                    throw new OverflowException();
                }

            }
            else
            {
                // Fill in dummy bytes
                byte l_dummyByte = 0b00000000;
                for (uint l_dataIndex = 0; l_dataIndex < sizeof(UInt64); ++l_dataIndex)
                {
                    l_convertedBytes[l_dataIndex] = l_dummyByte;
                }
                for (uint l_dataIndex = 0; l_dataIndex < l_truncatedBytes.Length; ++l_dataIndex)
                {
                    l_convertedBytes[sizeof(UInt64) - 1 - l_dataIndex] = l_truncatedBytes[l_truncatedBytes.Length - 1 - l_dataIndex];
                }
            }

            // Convert from Big endian to Little endian if this device is Little endian.
            if (BitConverter.IsLittleEndian == true)
            {
                Array.Reverse(l_convertedBytes);
            }
           
            return BitConverter.ToUInt64(l_convertedBytes, 0);
        }


        /// <summary>
        /// Check if i_target[i_offset] is positive number.
        /// </summary>
        /// <param name="i_target">target number</param>
        /// <param name="i_offset">offset</param>
        /// <returns>if positive then true.</returns>
        public bool IsPositiveValue(Byte[] i_target, UInt32 i_offset)
        {
            // Tests only the top bit of one byte. It serves both as the sign test and as the
            // short/long length-form test.
            return 0 == (0b10000000 & i_target[i_offset]);
        }

        /// <summary>
        /// Truncate unUsed bytes from Signed value.
        /// </summary>
        /// <param name="i_target">"target"</param>
        /// <param name="i_offset">start position</param>
        /// <param name="i_count">length</param>
        /// <returns>truncated target</returns>
        public byte[] TruncateSignedBytes(Byte[] i_target, UInt32 i_offset, UInt32 i_count)
        {
            // Drops a leading 00 only when the next byte's top bit is clear, and a leading FF only
            // when it is set, so the sign is kept. 00 00 01 2C becomes 01 2C, while 00 80 stays.
            // At least one byte is always kept, and a new array is always returned.
            Byte tmp_dummyByte;
            bool l_hasPositive;

            if (0b00000000 == i_target[i_offset])
            {
                tmp_dummyByte = 0b00000000;
                l_hasPositive = true;
            }
            else if (0b11111111 == i_target[i_offset])
            {
                tmp_dummyByte = 0b11111111;
                l_hasPositive = false;
            }
            else
            {
                // When the first byte is neither 00 nor FF, there is nothing to drop and the bytes
                // are copied unchanged.
                Byte[] l_returnBytes = new Byte[i_count];
                for (UInt32 l_offset = 0; l_offset < i_count; ++l_offset)
                {
                    l_returnBytes[l_offset] = i_target[i_offset + l_offset];
                }
                return l_returnBytes;
            }

            UInt32 l_tmpOffset = 0;
            for (UInt32 l_tmpCount = 0; l_tmpCount < i_count - 1; ++l_tmpCount)
            {
                Boolean l_targetByteIsDummyByte = i_target[i_offset + l_tmpCount] == tmp_dummyByte;
                Boolean l_nextBitIsNotSameWithDummyBit = IsPositiveValue(i_target, i_offset + l_tmpCount + 1) == l_hasPositive;

                if (!(l_targetByteIsDummyByte && l_nextBitIsNotSameWithDummyBit))
                {
                    break;
                }
                else
                {
                    ++l_tmpOffset;
                }
            }

            Byte[] l_result = new Byte[i_count - l_tmpOffset];
            for (UInt32 l_tempCount = 0; l_tempCount < i_count - l_tmpOffset; ++l_tempCount)
            {
                l_result[l_tempCount] = i_target[i_offset + l_tmpOffset + l_tempCount];
            }
            return l_result;
        }

        /// <summary>
        /// Truncate unUsed bytes from UnSigned value.
        /// </summary>
        /// <param name="i_target">"target"</param>
        /// <param name="i_offset">start position</param>
        /// <param name="i_count">length</param>
        /// <returns>truncated target</returns>
        public byte[] TruncateUnsignedBytes(Byte[] i_target, UInt32 i_offset, UInt32 i_count)
        {
            // This part make unsigned byte to signed byte.
            Byte[] targetBytes = new Byte[i_count + 1];
            // The 00 prefix makes a first byte with its top bit set read as positive, so FF
            // becomes 00 FF and not -1.
            targetBytes[0] = 0x00;
            for (UInt32 l_count = 0; l_count < i_count; ++l_count)
            {
                targetBytes[l_count + 1] = i_target[i_offset + l_count];
            }

            return TruncateSignedBytes(targetBytes, 0, (UInt32)targetBytes.Length);
        }

        /// <summary>
        /// Get length from tag field
        /// </summary>
        /// <param name="i_tagId">TagId</param>
        /// <returns>length from tag</returns>
        private UInt32 GetTagFieldLength(UInt32 i_tagId)
        {
            // Always one byte. TagIdToUInt32 rejects multi-byte tags to match.
            return 1;
        }

        /// <summary>
        /// Get length from length field
        /// </summary>
        /// <param name="i_valueLength">length of value</param>
        /// <returns>length from length field</returns>
        private UInt32 GetLengthFieldLength(UInt32 i_valueLength)
        {
            // Up to 127 the length fits in the short form. Otherwise the size is 1 plus the count
            // of significant bytes: 200 gives 2, 500 gives 3 and 70000 gives 4.
            if (i_valueLength <= 127)
            {
                return 1;
            }
            
            UInt32 l_lengthFieldLength = 0;
            while (0 < i_valueLength)
            {
                i_valueLength >>= 8;
                l_lengthFieldLength += 1;
            }

            return 1 + l_lengthFieldLength;
        }

        /// <summary>
        /// Get byteArray from tag
        /// </summary>
        /// <param name="i_tagId">tagID</param>
        /// <returns>byte array from tag</returns>
        public byte[] GetBytesFromTagId(UInt32 i_tagId)
        {
            Byte[] l_tagBytes = new Byte[GetTagFieldLength(i_tagId)];
            if (l_tagBytes.Length == 1)
            {
                // Only the low 8 bits of the tag are written.
                l_tagBytes[0] =  (Byte)i_tagId;
                return l_tagBytes;
            }
            else
            {
                throw new InvalidDataException();
            }
        }


        /// <summary>
        /// Get byteArray from length
        /// </summary>
        /// <param name="i_length">length</param>
        /// <returns>byte array from length</returns>
        public byte[] GetBytesFromLength(UInt32 i_length)
        {
            Byte[] l_lengthBytes = new Byte[GetLengthFieldLength(i_length)];
            if (l_lengthBytes.Length == 1)
            {
                l_lengthBytes[0] = (Byte)i_length;
            }
            else
            {
                // The first byte is 0x80 | count, and the low count bytes of the big-endian value
                // follow. 500 gives 82 01 F4.
                l_lengthBytes[0] = (Byte)((l_lengthBytes.Length - 1) | 0b10000000);
                Byte[] valueBytes = System.BitConverter.GetBytes(i_length);
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(valueBytes);
                }
                for (Int32 offset = 0; offset < l_lengthBytes.Length - 1; ++offset)
                {
                    l_lengthBytes[l_lengthBytes.Length - 1 - offset] = valueBytes[valueBytes.Length - 1 - offset];
                }
            }
            return l_lengthBytes;
        }


        /// <summary>
        /// Get byteArray from integer.
        /// </summary>
        /// <param name="i_value">integer value</param>
        /// <returns>byte array from integer</returns>
        public byte[] GetBytes(Int32 i_value)
        {
            // Shortest two's-complement form: 0 gives 00, 128 gives 00 80, -1 gives FF and -129
            // gives FF 7F.
            byte[] l_valueBytes = System.BitConverter.GetBytes(i_value);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(l_valueBytes);
            }
            return TruncateSignedBytes(l_valueBytes, 0, (UInt32)(l_valueBytes.Length));
        }


        /// <summary>
        /// Get byteArray from UInt32 type integer.
        /// </summary>
        /// <param name="i_value">UInt32 type integer value</param>
        /// <returns>byte array from UInt32 type integer</returns>
        public byte[] GetBytes(UInt32 i_value)
        {
            // Up to five bytes, with a 00 added when the top bit is set, so 255 gives 00 FF.
            byte[] l_valueBytes = System.BitConverter.GetBytes(i_value);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(l_valueBytes);
            }
            return TruncateUnsignedBytes(l_valueBytes, 0, (UInt32)(l_valueBytes.Length));
        }


        /// <summary>
        /// Get byteArray from UInt64 type integer.
        /// </summary>
        /// <param name="i_value">UInt64 type integer value</param>
        /// <returns>byte array from UInt64 type integer</returns>
        public byte[] GetBytes(UInt64 i_value)
        {
            // Same rule for 64 bits, so up to nine bytes.
            byte[] l_valueBytes = System.BitConverter.GetBytes(i_value);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(l_valueBytes);
            }
            return TruncateUnsignedBytes(l_valueBytes, 0, (UInt32)(l_valueBytes.Length));
        }
    }

}
