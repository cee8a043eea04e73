namespace Newtonsoft.Json
{
    /// <summary>
    /// Selects which typed value a JSON reader call produces, from plain Read up to DateTimeOffset.
    /// </summary>
    internal enum ReadType
    {
        Read = 0,
        ReadAsInt32 = 1,
        ReadAsBytes = 2,
        ReadAsString = 3,
        ReadAsDecimal = 4,
        ReadAsDateTime = 5,
        ReadAsDateTimeOffset = 6
    }
}
