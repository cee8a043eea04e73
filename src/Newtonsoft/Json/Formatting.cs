namespace Newtonsoft.Json
{
    /// <summary>
    /// Controls the layout of written JSON.
    /// </summary>
    public enum Formatting
    {
        /// <summary>
        /// None, the zero default, writes no indentation or line breaks.
        /// </summary>
        None = 0,
        Indented = 1
    }
}
