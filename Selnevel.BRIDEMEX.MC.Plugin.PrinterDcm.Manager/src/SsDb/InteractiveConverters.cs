using System;
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.SsDb
{
    /// <summary>
    /// Convert code to message string.
    /// </summary>
    public interface IValueConverter
    {
        /// <summary>
        /// Convert raw value to message string.
        /// </summary>
        /// <param name="raw">original value.</param>
        /// <returns>Converted string.</returns>
        string Convert(string raw);
    }

    /// <summary>
    /// Convert struct value to message string.
    /// </summary>
    public interface IStructValueConverter
    {
        /// <summary>
        /// Convert bytes to message string.
        /// </summary>
        /// <param name="bytes">raw bytes</param>
        /// <returns>Converted string.</returns>
        string Convert(byte[] bytes);
    }

    /// <summary>
    /// Hook code to struct detail ui model.
    /// </summary>
    public interface IStructDetailHooker
    {
        /// <summary>
        /// Hook model before searching value by code in DB.
        /// </summary>
        /// <param name="src">code model received.</param>
        /// <returns>New code model.</returns>
        string PreHook(string src);

        /// <summary>
        /// Hook struct detail ui model.
        /// </summary>
        /// <param name="src">structure ui model.</param>
        /// <returns>New structure ui model.</returns>
        IEnumerable<StructDetailUiModel> PostHook(IEnumerable<StructDetailUiModel> src);
    }
}
