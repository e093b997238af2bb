using System;
using System.Text;

namespace Selnevel.BRIDEMEX.ResourceManagement.Commons.File
{
    /// <summary>
    /// Read data from array
    /// </summary>
    public class DataReader
    {
        /// <summary>
        /// Get short data from the given offset.
        /// </summary>
        /// <param name="data">The data from which to read.</param>
        /// <param name="offset">The offset to read.</param>
        /// <returns>The read value.</returns>
        public static short GetShort(byte[] data, uint offset)
        {
            // Throws when fewer than two bytes remain at offset.
            if (data.Length < offset + 2)
            {
                throw new InvalidOperationException();
            }

            // The high byte comes first. The cast makes bytes FF FE read as -2.
            return (short)((data[offset] << 8) + data[offset + 1]);
        }

        /// <summary>
        /// Get ushort data from the given offset.
        /// </summary>
        /// <param name="data">The data from which to read.</param>
        /// <param name="offset">The offset to read.</param>
        /// <returns>The read value.</returns>
        public static ushort GetUShort(byte[] data, uint offset)
        {
            if (data.Length < offset + 2)
            {
                throw new InvalidOperationException();
            }

            // Bytes FF FE read as 65534.
            return (ushort)((data[offset] << 8) + data[offset + 1]);
        }

        /// <summary>
        /// Get long data from the given offset.
        /// </summary>
        /// <param name="data">The data from which to read.</param>
        /// <param name="offset">The offset to read.</param>
        /// <returns>The read value.</returns>
        public static int GetLong(byte[] data, uint offset)
        {
            if (data.Length < offset + 4)
            {
                throw new InvalidOperationException();
            }
            
            // The first byte lands in the sign bit, so bytes 80 00 00 00 read as int.MinValue.
            return (data[offset] << 24)
                + (data[offset + 1] << 16)
                + (data[offset + 2] << 8)
                + data[offset + 3];
        }

        /// <summary>
        /// Get unsigned long data from the given offset.
        /// </summary>
        /// <param name="data">The data from which to read.</param>
        /// <param name="offset">The offset to read.</param>
        /// <returns>The read value.</returns>
        public static uint GetULong(byte[] data, uint offset)
        {
            if (data.Length < offset + 4)
            {
                throw new InvalidOperationException();
            }

            // Each part is cast to uint, so bytes 80 00 00 00 read as 2147483648.
            return (uint)(data[offset] << 24)
                + (uint)(data[offset + 1] << 16)
                + (uint)(data[offset + 2] << 8)
                + data[offset + 3];
        }

        /// <summary>
        /// Get long data from the given offset in little endian byte order.
        /// </summary>
        /// <param name="data">The data from which to read.</param>
        /// <param name="offset">The offset to read.</param>
        /// <returns>The read value.</returns>
        public static uint GetULongLE(byte[] data, uint offset)
        {
            if (data.Length < offset + 4)
            {
                throw new InvalidOperationException();
            }

            // The shifts are done on int before the cast. A top byte of 0x80 or more still gives
            // the right bit pattern.
            return (uint)data[offset]
                + (uint)(data[offset + 1] << 8)
                + (uint)(data[offset + 2] << 16)
                + (uint)(data[offset + 3] << 24);
        }

        /// <summary>
        /// Get 64bit data from the given offset in big endian byte order.
        /// </summary>
        /// <param name="data">The data from which to read.</param>
        /// <param name="offset">The offset to read.</param>
        /// <returns>The read value.</returns>
        public static long GetInt64(byte[] data, uint offset)
        {
            if (data.Length < offset + 8)
            {
                throw new InvalidOperationException();
            }

            // The low half must be unsigned. Read signed, a low word of 0x80000000 would subtract
            // from the high half instead of adding.
            return ((long)GetLong(data, offset) << 32) + GetULong(data, offset + 4);
        }

        /// <summary>
        /// Copies a ushort array.
        /// </summary>
        /// <param name="data">The data to get.</param>
        /// <param name="offset">The offset to start reading.</param>
        /// <param name="dst">The destination array.</param>
        public static void CopyUShortArray(byte[] data, uint offset, ushort[] dst)
        {
            for (int i = 0, size = dst.Length; i < size; i++)
            {
                // Offsets step by two bytes. A read past the end throws partway, after the earlier
                // elements have already been filled.
                dst[i] = GetUShort(data, (uint)(offset + i * 2));
            }
        }

        /// <summary>
        /// Copies a short array.
        /// </summary>
        /// <param name="data">The data to get.</param>
        /// <param name="offset">The offset to start reading.</param>
        /// <param name="dst">The destination array.</param>
        public static void CopyShortArray(byte[] data, uint offset, short[] dst)
        {
            for (int i = 0, size = dst.Length; i < size; i++)
            {
                dst[i] = GetShort(data, (uint)(offset + i * 2));
            }
        }

        /// <summary>
        /// Converts a block to a string with UTF8 encoding.
        /// </summary>
        /// <param name="data">The target data.</param>
        /// <param name="offset">The offset to start reading.</param>
        /// <param name="length">The length to read.</param>
        /// <returns>The string converted from the specified region.</returns>
        public static string BlockToString(byte[] data, uint offset, uint length)
        {
            return BlockToString(data, offset, length, Encoding.UTF8);
        }

        /// <summary>
        /// Converts a block to a string.
        /// </summary>
        /// <param name="data">The target data.</param>
        /// <param name="offset">The offset to start reading.</param>
        /// <param name="length">The length to read.</param>
        /// <param name="encoding">The text encoding to use.</param>
        /// <returns>The string converted from the specified region.</returns>
        public static string BlockToString(byte[] data, uint offset, uint length, Encoding encoding)
        {
            byte[] block = new byte[length];
            // This overload has no explicit length check. Array.Copy throws when the block runs
            // past the end of data.
            Array.Copy(data, offset, block, 0, length);
            try
            {
                return encoding.GetString(block);
            }
            catch
            {
                // Any decoding failure gives null, so callers must test for null instead of
                // catching.
                return null;
            }
        }

        /// <summary>
        /// Toggles endianness of a value
        /// </summary>
        /// <param name="v">value to which endian-changing is applied</param>
        /// <returns>endian-changed value</returns>
        public static ushort ToggleEndian(ushort v)
        {
            // Swaps the two bytes. 0x1234 becomes 0x3412.
            return (ushort)(((v << 8) & 0xff00) | ((v >> 8) & 0x00ff));
        }

        /// <summary>
        /// Toggles endianness of a value
        /// </summary>
        /// <param name="value">value to which endian-changing is applied</param>
        /// <returns>endian-changed value</returns>
        public static short ToggleEndian(short value)
        {
            // Widening through ushort keeps the sign bits out of the shifts. A negative short
            // would otherwise fill the upper bits.
            uint v = (ushort)value;
            return (short)(((v << 8) & 0xff00) | ((v >> 8) & 0x00ff));
        }

        /// <summary>
        /// Toggles endianness of a value
        /// </summary>
        /// <param name="v">value to which endian-changing is applied</param>
        /// <returns>endian-changed value</returns>
        public static uint ToggleEndian(uint v)
        {
            return ((v << 24) & 0xff000000)
                | ((v << 8) & 0x00ff0000)
                | ((v >> 8) & 0x0000ff00)
                | ((v >> 24) & 0x000000ff);
        }

        /// <summary>
        /// Toggles endianness of a value
        /// </summary>
        /// <param name="value">value to which endian-changing is applied</param>
        /// <returns>endian-changed value</returns>
        public static int ToggleEndian(int value)
        {
            uint v = (uint)value;
            // This works on the unsigned bits, so negative input swaps correctly. For example -2
            // (0xFFFFFFFE) becomes 0xFEFFFFFF.
            return (int)
                (((v << 24) & 0xff000000)
                | ((v << 8) & 0x00ff0000)
                | ((v >> 8) & 0x0000ff00)
                | ((v >> 24) & 0x000000ff));
        }
    }
}
