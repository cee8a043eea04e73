namespace Newtonsoft.Json
{
    /// <summary>
    /// Controls how time zones of dates are treated.
    /// </summary>
    public enum DateTimeZoneHandling
    {
        /// <summary>
        /// Explicit values keep each option's number fixed even if members are reordered.
        /// </summary>
        Local = 0,
        Utc = 1,
        Unspecified = 2,
        RoundtripKind = 3
    }
}
