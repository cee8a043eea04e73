namespace Newtonsoft.Json
{
    /// <summary>
    /// The state a JSON writer is in.
    /// </summary>
    public enum WriteState
    {
        /// <summary>
        /// Error is zero, so a default WriteState value reads as Error.
        /// </summary>
        Error = 0,
        Closed = 1,
        Object = 2,
        Array = 3,
        Constructor = 4,
        Property = 5,
        Start = 6
    }
}
