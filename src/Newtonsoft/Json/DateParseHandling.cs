namespace Newtonsoft.Json
{
    /// <summary>
    /// Controls whether date-like strings are read as dates.
    /// </summary>
    public enum DateParseHandling
    {
        /// <summary>
        /// None leaves date-like strings as strings.
        /// </summary>
        None = 0,
        DateTime = 1,
        DateTimeOffset = 2
    }
}
