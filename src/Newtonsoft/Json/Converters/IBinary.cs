using System.Numerics;
using Newtonsoft.Json;

namespace Newtonsoft.Json.Converters
{
    /// <summary>
    /// Lets a converter obtain a binary value as a byte array.
    /// </summary>
    internal interface IBinary
    {
        byte[] ToArray();
    }
}
