namespace Newtonsoft.Json
{
    /// <summary>
    /// Controls the type used for floating point numbers that are read.
    /// </summary>
    public enum FloatParseHandling
    {
        /// <summary>
        /// Double is the zero default.
        /// </summary>
        Double = 0,
        Decimal = 1
    }
}
