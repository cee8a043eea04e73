namespace Newtonsoft.Json
{
    /// <summary>
    /// Controls what happens when JSON holds a member the target type lacks.
    /// </summary>
    public enum MissingMemberHandling
    {
        /// <summary>
        /// Ignore, the zero default, skips members the target type lacks.
        /// </summary>
        Ignore = 0,
        Error = 1
    }
}
