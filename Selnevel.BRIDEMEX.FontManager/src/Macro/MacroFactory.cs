/*
 * Turns a macro file path into a validated MacroBase subclass whose Extension matches the file's,
 * throwing FileNotFoundException, InvalidOperationException or FormatException for a missing file,
 * an unknown extension or failed validation.
 */
namespace Selnevel.BRIDEMEX.FontManager.Macro
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;

    public static class MacroFactory
    {
        private static readonly NamedInstanceFactory<MacroBase> m_factory = new NamedInstanceFactory<MacroBase>("Macro");

        private static readonly IDictionary<string, string> m_extensions = new Dictionary<string, string>();

        /// <summary>
        /// Creates a throwaway instance of each registered name only to read its Extension; a
        /// duplicate extension makes Dictionary.Add throw inside the type initializer.
        /// </summary>
        static MacroFactory()
        {
            foreach (var name in m_factory.Names)
            {
                m_extensions.Add(m_factory.Create(name).Extension, name);
            }
        }

        public static MacroBase CreateMacro(string filename)
        {
            if (!File.Exists(filename))
            {
                throw new FileNotFoundException();
            }

            // The extension is lower-cased and keeps its dot, so "M.P5E" looks up ".p5e" in a
            // case-sensitive dictionary.
            if (m_extensions.TryGetValue(Path.GetExtension(filename).ToLowerInvariant(), out var type))
            {
                var macro = m_factory.Create(type).WithFilename(filename);
                if (!macro.Validate())
                {
                    throw new FormatException();
                }

                return macro;
            }

            throw new InvalidOperationException();
        }
    }
}
