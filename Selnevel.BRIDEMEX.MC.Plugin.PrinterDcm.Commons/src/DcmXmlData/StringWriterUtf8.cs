/*
 * StringWriter that reports UTF-8 as its encoding, so XML written through it declares encoding
 * utf-8.
 */
using System.IO;
using System.Text;
namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmXmlData
{
    public class StringWriterUtf8 : StringWriter
    {
        public override Encoding Encoding
        {
            get
            {
                return Encoding.UTF8;
            }
        }
    }
}
