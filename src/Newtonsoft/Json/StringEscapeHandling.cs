namespace Newtonsoft.Json
{
    /// <summary>
    /// Controls which characters are escaped in written strings.
    /// </summary>
    public enum StringEscapeHandling
    {
        /// <summary>
        /// Default is the zero value; the other two escape more characters.
        /// </summary>
        Default = 0,
        EscapeNonAscii = 1,
        EscapeHtml = 2
    }
}
