using CsvHelper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Selnevel.BRIDEMEX.MC.Manager.Export
{
    /// <summary>
    /// Provides settings for <see cref="CsvExporter"/>.
    /// </summary>
    public class CsvExporterSettings<T> : ExporterSettings<T>
    {
        /// <summary>
        /// Character used for CSV delimiting.
        /// Final value will default to ",".
        /// </summary>
        public string Delimiter { get; } = ",";

        /// <summary>
        /// <see cref="Encoding"/> used for the worksheet's content.
        /// Defaults <see cref="Encoding.UTF8"/>.
        /// </summary>
        public Encoding Encoding { get; } = Encoding.UTF8;

        /// <summary>
        /// Initializes an instance of <see cref="CsvExporterSettings"/>
        /// with the default delimiter and encoding.
        /// </summary>
        public CsvExporterSettings()
            : this(null)
        {
        }

        /// <summary>
        /// Initializes an instance of <see cref="CsvExporterSettings"/>.
        /// Can specify custom delimiter, encoding, and headers.
        /// </summary>
        /// <param name="Delimiter">A custom delimiter. Defaults to ",".</param>
        /// <param name="Encoding">The encoding to be used when reading/writing. Defaults to <see cref="Encoding.UTF8"/>.</param>
        public CsvExporterSettings(string Delimiter, Encoding Encoding = null)
        {
            // A null argument keeps "," or UTF-8. Both properties are get-only, so only the
            // constructor can change them.
            if (Delimiter != null)
                this.Delimiter = Delimiter;
            if (Encoding != null)
                this.Encoding = Encoding;
        }
    }

    /// <summary>
    /// Non-generic settings for object rows, with the same defaults.
    /// </summary>
    public class CsvExporterSettings: CsvExporterSettings<object>
    {
        public CsvExporterSettings()
            : this(null)
        {
        }

        public CsvExporterSettings(string Delimiter, Encoding Encoding = null) : base(Delimiter, Encoding)
        {
        }

    }

    /// <summary>
    /// Provides functionality for exporting a list of objects as a CSV.
    /// </summary>
    public class CsvExporter<T> : Exporter<T, CsvExporterSettings<T>, CsvWriter> where T : class
    {
        private readonly bool SanitizeForInjection;

        /// <summary>
        /// Initializes an instance of <see cref="CsvExporter"/>
        /// allowing for custom settings.
        /// </summary>
        /// <param name="settings"><see cref="CsvExporterSettings"/></param>
        public CsvExporter(CsvExporterSettings<T> settings)
            : base(settings)
        {
            // Injection sanitizing is on for every delimiter except tab, so tab-separated output
            // keeps a leading =, +, - or @ as written.
            SanitizeForInjection = this.Settings.Delimiter != "\t";
        }

        /// <summary>
        /// Exports list of objects as a csv.
        /// </summary>
        /// <param name="source">Collection of objects of type <typeparamref name="T"/> to be exported.</param>
        /// <returns><see cref="MemoryStream"/>.</returns>
        public override MemoryStream Export(IEnumerable<T> source)
        {
            return ExportUsing(strategy =>
            {
                this.ExportRange(source, strategy);
            });
        }

        /// <summary>
        /// The writer gets its own inner stream, because disposing the writer closes it. The text
        /// is copied into a new stream that is rewound and returned, and the caller must dispose
        /// it.
        /// </summary>
        public override MemoryStream ExportUsing(Action<CsvWriter> strategy)
        {
            MemoryStream ms = new MemoryStream();
            using (StreamWriter writer = new StreamWriter(new MemoryStream(), this.Settings.Encoding))
            {
                using (var serializer = new CsvWriter(writer))
                {
                    // Configuration must be set before strategy writes any record.
                    serializer.Configuration.SanitizeForInjection = this.SanitizeForInjection;
                    // An empty delimiter leaves CsvHelper's default in place.
                    if (!string.IsNullOrEmpty(this.Settings.Delimiter))
                        serializer.Configuration.Delimiter = this.Settings.Delimiter;

                    if (strategy != null)
                        strategy(serializer);

                    // Flushing pushes the writer's buffered text into the inner stream; without it
                    // the copy would miss the end of the output.
                    writer.Flush();
                    writer.BaseStream.Position = 0;
                    writer.BaseStream.CopyTo(ms);
                    // Rewound so the caller reads from the start.
                    ms.Position = 0;
                    return ms;
                }
            }
        }
    }
}
