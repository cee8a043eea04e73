namespace Newtonsoft.Json
{
    /// <summary>
    /// Kind of container, or None, that JSON reading or writing is inside.
    /// </summary>
    internal enum JsonContainerType
    {
        None = 0,
        Object = 1,
        Array = 2,
        Constructor = 3
    }
}
