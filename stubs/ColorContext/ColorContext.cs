// Stands in for WPF's System.Windows.Media.ColorContext (PresentationCore), which Mono lacks:
// ColorManager builds one only to have the file checked as an ICC profile. This one opens the
// file and checks the profile header: its "acsp" signature and a size that the file holds.
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace System.Windows.Media
{
    public class ColorContext
    {
        private const int HeaderLength = 128;

        public ColorContext(Uri profileUri)
        {
            byte[] data = File.ReadAllBytes(profileUri.LocalPath);
            uint size = data.Length < HeaderLength ? 0 : (uint)(data[0] << 24 | data[1] << 16 | data[2] << 8 | data[3]);
            if (data.Length < HeaderLength || Encoding.ASCII.GetString(data, 36, 4) != "acsp" || size < HeaderLength || size > data.Length)
            {
                // What WPF raises for a file that is no colour profile (WINCODEC_ERR_BADHEADER).
                throw new COMException("The file is not a valid ICC profile.", unchecked((int)0x88982F61));
            }
        }
    }
}
