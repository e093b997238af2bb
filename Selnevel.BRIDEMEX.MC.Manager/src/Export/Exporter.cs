/*
 * Abstract base for exporters that turn a sequence of T into a MemoryStream, either from the
 * column settings S or from a caller's action applied to a writer of type W.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Selnevel.BRIDEMEX.MC.Manager.Export
{
    public abstract class Exporter<T, S, W> : IExporter<T> where T : class where S : ExporterSettings<T>, new()
    {
        public S Settings { get; } = new S();

        protected Exporter(S settings)
        {
            // Settings already holds a fresh S, so a null argument leaves those defaults in place
            // instead of setting null.
            if (settings != null)
                this.Settings = settings;
        }

        public abstract MemoryStream Export(IEnumerable<T> source);

        public abstract MemoryStream ExportUsing(Action<W> strategy);
    }
}
