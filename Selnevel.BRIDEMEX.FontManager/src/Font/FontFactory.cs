/*
 * Turns a font file path into a validated FontBase subclass chosen by the file's extension,
 * throwing a different exception for a missing file, an unknown extension and failed validation.
 */
namespace Selnevel.BRIDEMEX.FontManager.Font
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;

    public static class FontFactory
    {
        private static readonly NamedInstanceFactory<FontBase> m_factory = new NamedInstanceFactory<FontBase>("Font");

        private static readonly IDictionary<string, string> m_extensions = new Dictionary<string, string>();

        /// <summary>
        /// Creates one instance per registered name only to read its Extension; if two types share
        /// an extension, Dictionary.Add throws and the type initializer fails.
        /// </summary>
        static FontFactory()
        {
            foreach (var name in m_factory.Names)
            {
                m_extensions.Add(m_factory.Create(name).Extension, name);
            }
        }

        public static FontBase CreateFont(string filename)
        {
            if (!File.Exists(filename))
            {
                throw new FileNotFoundException();
            }

            // Path.GetExtension keeps the dot and the dictionary lookup is case-sensitive, so
            // "x.ABC" looks up ".abc" and matches only an Extension written in lower case with its
            // dot.
            if (m_extensions.TryGetValue(Path.GetExtension(filename).ToLowerInvariant(), out var type))
            {
                var font = m_factory.Create(type).WithFilename(filename);
                if (!font.Validate())
                {
                    throw new FormatException();
                }

                return font;
            }

            throw new InvalidOperationException();
        }
    }
}
