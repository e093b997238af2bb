/*
 * Abstract base for font files: subclasses supply the type name, extension, validation and bytes
 * to download, and WithFilename stores the path and returns the same instance for chaining.
 */
namespace Selnevel.BRIDEMEX.FontManager.Font
{
    using ResourceManagement.Commons.File;

    public abstract class FontBase : DataBlock
    {
        public abstract string FontTypeName { get; }

        public string Filename { get; private set; }

        public string FontName { get; set; }

        public abstract string Extension { get; }

        internal FontBase WithFilename(string filename)
        {
            Filename = filename;

            return this;
        }

        public abstract bool Validate();

        public abstract byte[] GetDownloadableData();
    }
}
