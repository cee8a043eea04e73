using System;

namespace Newtonsoft.Json
{
    /// <summary>
    /// Specifies float format handling options when writing special floating point numbers, e.g. <see cref="F:System.Double.NaN"/>,
    /// <see cref="F:System.Double.PositiveInfinity"/> and <see cref="F:System.Double.NegativeInfinity"/> with <see cref="JsonWriter"/>.
    /// </summary>
    public enum FloatFormatHandling
    {
        /// <summary>
        /// Write special floating point numbers as strings in the JSON.
        /// </summary>
        String,
        /// <summary>
        /// Write special floating point numbers as symbols in the JSON, e.g. NaN, Infinity, -Infinity.
        /// </summary>
        Symbol,
        /// <summary>
        /// Write special floating point numbers as the property's default value in JSON, e.g. null, 0.0, 0.0.
        /// </summary>
        DefaultValue
    }
}
