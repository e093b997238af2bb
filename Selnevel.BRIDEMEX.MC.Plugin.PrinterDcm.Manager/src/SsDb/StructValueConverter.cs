/*
 * Maps a struct field's value type name to an IStructValueConverter taken from a
 * NamedInstanceFactory. It also supplies a helper that reads 1, 2, 4 or 8 bytes as an unsigned
 * number.
 */
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.SsDb.StructConverters;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.SsDb.SubConverters;
using NLog;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.SsDb
{
    public class StructValueConverter
    {
        /// <summary>
        /// Spaces are removed and a leading digit gets an underscore, so "16 bit" is looked up as
        /// "_16bit". Empty or unregistered names fall back to echoConverter.
        /// </summary>
        public static IStructValueConverter GetConverter(string valueType)
        {
            string type = valueType.Replace(" ", "");
            if (string.IsNullOrEmpty(type))
            {
                return new StructConverters.echoConverter();
            }
            if (char.IsDigit(type[0]))
            {
                type = "_" + type;
            }
            try
            {
                return s_converterFactory.Create(type);
            }
            catch (System.Collections.Generic.KeyNotFoundException)
            {
                return new StructConverters.echoConverter();
            }
        }

        /// <summary>
        /// Converts a byte array to an unsigned integer
        /// </summary>
        /// <param name="bytes">the byte array to convert</param>
        /// <returns>the unsigned integer</returns>
        internal static ulong ConvertToNumber(byte[] bytes)
        {
            // Bytes are read in BitConverter's platform order, so {0x02, 0x01} is 258 on a
            // little-endian machine.
            switch (bytes.Length)
            {
                case 1:
                    return bytes[0];
                case 2:
                    return System.BitConverter.ToUInt16(bytes, 0);
                case 4:
                    return System.BitConverter.ToUInt32(bytes, 0);
                case 8:
                    return System.BitConverter.ToUInt64(bytes, 0);
                default:
                    // Not support other than 1, 2, 4 and 8 byte data.
                    return 0;
            }
        }

        static NamedInstanceFactory<IStructValueConverter> s_converterFactory = new NamedInstanceFactory<IStructValueConverter>("Converter");
    }
}
