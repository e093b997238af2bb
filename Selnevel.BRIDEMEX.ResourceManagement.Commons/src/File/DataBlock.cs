using System;
using System.IO;
using System.Text;

namespace Selnevel.BRIDEMEX.ResourceManagement.Commons.File
{
    /// <summary>
    /// A class to get data from arrays.
    /// </summary>
    public abstract class DataBlock
    {
        /// <summary>
        /// Gets a byte data.
        /// </summary>
        /// <param name="data">The byte array.</param>
        /// <param name="offset">The offest.</param>
        /// <returns>byte value</returns>
        public static byte GetByte(byte[] data, uint offset)
        {
            // Throws when fewer than one byte remains at offset. An offset near uint.MaxValue
            // wraps offset + 1 to zero, so the check passes and the index throws instead.
            if (data.Length < offset + 1)
            {
                throw new InvalidOperationException();
            }
            return data[offset];
        }

        /// <summary>
        /// Gets a byte array.
        /// </summary>
        /// <param name="data">The target array.</param>
        /// <param name="offset">The offest.</param>
        /// <param name="length">The length of data to get.</param>
        /// <returns>byte array</returns>
        public static byte[] GetBytes(byte[] data, uint offset, uint length)
        {
            // A length of zero at offset equal to data.Length passes and returns an empty array.
            // The uint sum can wrap for very large values, letting the check pass.
            if (data.Length < offset + length)
            {
                throw new InvalidOperationException();
            }
            // The result is a new array, so the caller may change it without touching data.
            byte[] dst = new byte[length];
            Array.Copy(data, offset, dst, 0, length);
            return dst;
        }

        /// <summary>
        /// Gets a short data.
        /// </summary>
        /// <param name="data">The byte array.</param>
        /// <param name="offset">The offest.</param>
        /// <returns>short value</returns>
        public static short GetShort(byte[] data, uint offset)
        {
            // Always read big endian, whatever PrinterIsBigEndian says; only the writers consult
            // that flag.
            return DataReader.GetShort(data, offset);
        }

        /// <summary>
        /// Gets a short data as an unsigned value.
        /// </summary>
        /// <param name="data">The byte array.</param>
        /// <param name="offset">The offset.</param>
        /// <returns>The value as <see cref="ushort"/>.</returns>
        public static ushort GetUShort(byte[] data, uint offset)
        {
            return DataReader.GetUShort(data, offset);
        }

        /// <summary>
        /// Gets a long data.
        /// </summary>
        /// <param name="data">The byte array.</param>
        /// <param name="offset">The offest.</param>
        /// <returns>long value</returns>
        public static int GetLong(byte[] data, uint offset)
        {
            return DataReader.GetLong(data, offset);
        }

        /// <summary>
        /// Gets a long data as an unsigned value.
        /// </summary>
        /// <param name="data">The byte array.</param>
        /// <param name="offset">The offset.</param>
        /// <returns>The value as <see cref="uint"/>.</returns>
        public static uint GetULong(byte[] data, uint offset)
        {
            return DataReader.GetULong(data, offset);
        }

        /// <summary>
        /// Gets a long data in little endian byte order.
        /// </summary>
        /// <param name="data">The byte array.</param>
        /// <param name="offset">The offset.</param>
        /// <returns>The value as <see cref="uint"/>.</returns>
        public static uint GetULongLE(byte[] data, uint offset)
        {
            // The only reader that takes the low byte first. For bytes 01 00 00 00 it returns 1,
            // where GetULong returns 0x01000000.
            return DataReader.GetULongLE(data, offset);
        }

        /// <summary>
        /// Gets a 64bit data in big endian byte order.
        /// </summary>
        /// <param name="data">The byte array.</param>
        /// <param name="offset">The offset.</param>
        /// <returns>The value as <see cref="long"/>.</returns>
        public static long GetInt64(byte[] data, uint offset)
        {
            // The high four bytes come first. For bytes 00 00 00 01 00 00 00 02 the result is
            // 0x0000000100000002.
            return DataReader.GetInt64(data, offset);
        }

        /// <summary>
        /// Gets a ushort array.
        /// </summary>
        /// <param name="data">The data to get.</param>
        /// <param name="offset">The offest.</param>
        /// <param name="dst">The destination array.</param>
        public static void CopyUShortArray(byte[] data, uint offset, ushort[] dst)
        {
            // Reads dst.Length values, two bytes apart, starting at offset. An empty dst reads
            // nothing.
            DataReader.CopyUShortArray(data, offset, dst);
        }

        /// <summary>
        /// Gets a short array.
        /// </summary>
        /// <param name="data">The data to get.</param>
        /// <param name="offset">The offest.</param>
        /// <param name="dst">The destination array.</param>
        public static void CopyShortArray(byte[] data, uint offset, short[] dst)
        {
            DataReader.CopyShortArray(data, offset, dst);
        }

        /// <summary>
        /// Gets the string which is converted from a specified data block with UTF8 encoding.
        /// </summary>
        /// <param name="data">The data to get.</param>
        /// <param name="offset">The offest.</param>
        /// <param name="length">The length of data to get.</param>
        /// <returns>The string value of the block.</returns>
        public static string BlockToString(byte[] data, uint offset, uint length)
        {
            // Returns null rather than throwing when the bytes cannot be decoded.
            return DataReader.BlockToString(data, offset, length);
        }

        /// <summary>
        /// Gets the string which is converted from a specified data block.
        /// </summary>
        /// <param name="data">The data to get.</param>
        /// <param name="offset">The offest.</param>
        /// <param name="length">The length of data to get.</param>
        /// <param name="encoding">The text encoding to use.</param>
        /// <returns>The string value of the block.</returns>
        public static string BlockToString(byte[] data, uint offset, uint length, Encoding encoding)
        {
            return DataReader.BlockToString(data, offset, length, encoding);
        }

        /// <summary>
        /// Toggles an endian of data.
        /// </summary>
        /// <param name="v">The value.</param>
        /// <returns>The endian-toggled value.</returns>
        public static ushort ToggleEndian(ushort v)
        {
            // Swapping the bytes twice gives back the original value, so the same call converts in
            // either direction.
            return DataReader.ToggleEndian(v);
        }

        /// <summary>
        /// Toggles an endian of data.
        /// </summary>
        /// <param name="v">The value.</param>
        /// <returns>The endian-toggled value.</returns>
        public static short ToggleEndian(short v)
        {
            return DataReader.ToggleEndian(v);
        }

        /// <summary>
        /// Toggles an endian of data.
        /// </summary>
        /// <param name="v">The value.</param>
        /// <returns>The endian-toggled value.</returns>
        public static uint ToggleEndian(uint v)
        {
            return DataReader.ToggleEndian(v);
        }

        /// <summary>
        /// Toggles an endian of data.
        /// </summary>
        /// <param name="v">The value.</param>
        /// <returns>The endian-toggled value.</returns>
        public static int ToggleEndian(int v)
        {
            return DataReader.ToggleEndian(v);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the printer is big endian.
        /// </summary>
        protected static bool PrinterIsBigEndian { get; set; } = true;

        /// <summary>
        /// Writes an <see cref="int"/> value.
        /// </summary>
        /// <param name="writer">The stream.</param>
        /// <param name="data">The data.</param>
        public static void Write(BinaryWriter writer, int data)
        {
            // BinaryWriter always writes little endian, so the bytes are swapped first for a big
            // endian printer. For 0x01020304 the stream gets 01 02 03 04.
            writer.Write(PrinterIsBigEndian ? ToggleEndian(data) : data);
        }

        /// <summary>
        /// Writes an <see cref="uint"/> value.
        /// </summary>
        /// <param name="writer">The stream.</param>
        /// <param name="data">The data.</param>
        public static void Write(BinaryWriter writer, uint data)
        {
            writer.Write(PrinterIsBigEndian ? ToggleEndian(data) : data);
        }

        /// <summary>
        /// Writes an <see cref="short"/> value.
        /// </summary>
        /// <param name="writer">The stream.</param>
        /// <param name="data">The data.</param>
        public static void Write(BinaryWriter writer, short data)
        {
            writer.Write(PrinterIsBigEndian ? ToggleEndian(data) : data);
        }

        /// <summary>
        /// Writes an <see cref="ushort"/> value.
        /// </summary>
        /// <param name="writer">The stream.</param>
        /// <param name="data">The data.</param>
        public static void Write(BinaryWriter writer, ushort data)
        {
            writer.Write(PrinterIsBigEndian ? ToggleEndian(data) : data);
        }

        /// <summary>
        /// Writes an <see cref="byte"/> value.
        /// </summary>
        /// <param name="writer">The stream.</param>
        /// <param name="data">The data.</param>
        public static void Write(BinaryWriter writer, byte data)
        {
            // A single byte has no order, so it is written unchanged.
            writer.Write(data);
        }

        /// <summary>
        /// Writes a byte array value.
        /// </summary>
        /// <param name="writer">The stream.</param>
        /// <param name="data">The data.</param>
        public static void Write(BinaryWriter writer, byte[] data)
        {
            // The bytes go out as given, with no length prefix.
            writer.Write(data);
        }

        /// <summary>
        /// Writes an ASCII string value.
        /// </summary>
        /// <param name="writer">The stream.</param>
        /// <param name="data">The data.</param>
        public static void Write(BinaryWriter writer, string data)
        {
            // Characters outside ASCII are encoded as the encoder's replacement byte.
            Write(writer, data, Encoding.ASCII);
        }

        /// <summary>
        /// Writes a string value.
        /// </summary>
        /// <param name="writer">The stream.</param>
        /// <param name="data">The data.</param>
        /// <param name="encoding">The encoding of the string.</param>
        public static void Write(BinaryWriter writer, string data, Encoding encoding)
        {
            // Only the encoded bytes are written, with no length and no terminator. The reader
            // must know the length from elsewhere.
            Write(writer, encoding.GetBytes(data));
        }

        /// <summary>
        /// Writes a <see cref="int"/> value.
        /// </summary>
        /// <param name="data">The destination byte array.</param>
        /// <param name="offset">The offset to write.</param>
        /// <param name="value">The value.</param>
        public static void Write(byte[] data, uint offset, int value)
        {
            // The shifts below always lay the value out high byte first, so it is swapped only
            // when the printer is little endian. This is the opposite test from the stream
            // writers, because the shifts already give big endian order.
            int v = PrinterIsBigEndian ? value : ToggleEndian(value);
            // The mask makes v a long, so the shift moves the top byte down without sign
            // extension. For 0x01020304 it writes 01 02 03 04.
            data[offset] = (byte)((v & 0xff000000) >> 24);
            data[offset + 1] = (byte)((v & 0x00ff0000) >> 16);
            data[offset + 2] = (byte)((v & 0x0000ff00) >> 8);
            data[offset + 3] = (byte)(v & 0x000000ff);
        }

        /// <summary>
        /// Writes a <see cref="uint"/> value.
        /// </summary>
        /// <param name="data">The destination byte array.</param>
        /// <param name="offset">The offset to write.</param>
        /// <param name="value">The value.</param>
        public static void Write(byte[] data, uint offset, uint value)
        {
            // The same layout as the int overload, with the same swap rule.
            uint v = PrinterIsBigEndian ? value : ToggleEndian(value);
            data[offset] = (byte)((v & 0xff000000) >> 24);
            data[offset + 1] = (byte)((v & 0x00ff0000) >> 16);
            data[offset + 2] = (byte)((v & 0x0000ff00) >> 8);
            data[offset + 3] = (byte)(v & 0x000000ff);
        }

        /// <summary>
        /// Writes a <see cref="short"/> value.
        /// </summary>
        /// <param name="data">The destination byte array.</param>
        /// <param name="offset">The offset to write.</param>
        /// <param name="value">The value.</param>
        public static void Write(byte[] data, uint offset, short value)
        {
            // The masks make this int arithmetic. For 0x0102 it writes 01 02 when the printer is
            // big endian.
            short v = PrinterIsBigEndian ? value : ToggleEndian(value);
            data[offset] = (byte)((v & 0xff00) >> 8);
            data[offset + 1] = (byte)(v & 0x00ff);
        }

        /// <summary>
        /// Writes a <see cref="ushort"/> value.
        /// </summary>
        /// <param name="data">The destination byte array.</param>
        /// <param name="offset">The offset to write.</param>
        /// <param name="value">The value.</param>
        public static void Write(byte[] data, uint offset, ushort value)
        {
            // The same layout as the short overload, with the same swap rule.
            ushort v = PrinterIsBigEndian ? value : ToggleEndian(value);
            data[offset] = (byte)((v & 0xff00) >> 8);
            data[offset + 1] = (byte)(v & 0x00ff);
        }

        /// <summary>
        /// Writes a <see cref="byte"/> value.
        /// </summary>
        /// <param name="data">The destination byte array.</param>
        /// <param name="offset">The offset to write.</param>
        /// <param name="value">The value.</param>
        public static void Write(byte[] data, uint offset, byte value)
        {
            // There is no bounds check. An offset past the end throws IndexOutOfRangeException,
            // not InvalidOperationException.
            data[offset] = value;
        }
    }
}
