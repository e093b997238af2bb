/*
 * Contract for turning a sequence of T into an in-memory stream; T is contravariant.
 */
using System.Collections.Generic;
using System.IO;

namespace Selnevel.BRIDEMEX.MC.Manager.Export
{
    public interface IExporter<in T>
    {
        MemoryStream Export(IEnumerable<T> source);
    }
}
