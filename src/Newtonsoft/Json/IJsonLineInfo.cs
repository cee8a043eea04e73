namespace Newtonsoft.Json
{
    /// <summary>
    /// Exposes the position inside the JSON text.
    /// </summary>
    public interface IJsonLineInfo
    {
        /// <summary>
        /// LineNumber and LinePosition carry meaning only when this returns true.
        /// </summary>
        bool HasLineInfo();

        int LineNumber { get; }

        int LinePosition { get; }
    }
}
