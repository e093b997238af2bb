using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.MC.Manager.Import
{
    public abstract class XlsxClassMap<T>
    {
        /// <summary>
        /// header holds the first row's texts; row is padded to at least the header's width.
        /// </summary>
        public abstract T ConvertFromString(IList<string> header, IList<string> row);
    }
}
