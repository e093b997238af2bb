using System;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA.Libraries
{
    /// <summary>
    /// Only properties can carry a converter, and only one, since multiple use is not allowed.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ValueConverterAttribute : Attribute
    {
        /// <summary>
        /// ValueConverterAttribute Constructor without converterParameters
        /// </summary>
        /// <param name="converterType">Type of the converter</param>
        public ValueConverterAttribute(Type converterType)
        {
            // ConverterParameters stays null on this path, so converters must accept a null
            // parameter array.
            ConverterType = converterType;
        }

        /// <summary>
        /// ValueConverterAttribute Constructor with converterParameters
        /// </summary>
        /// <param name="converterType">Type of the converter</param>
        /// <param name="converterParameters">An object array containing converter parameters. This is optional.</param>
        public ValueConverterAttribute(Type converterType, params object[] converterParameters)
        {
            ConverterType = converterType;
            // A params call with no extra arguments gives an empty array here rather than null.
            ConverterParameters = converterParameters;
        }

        /// <summary>
        /// Gets the type of the converter.
        /// </summary>
        public Type ConverterType { get; }

        /// <summary>
        /// Gets the optional params for the converter
        /// </summary>
        public object[] ConverterParameters { get; }
    }
}
