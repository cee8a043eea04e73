using System.Numerics;
using Newtonsoft.Json;

namespace Newtonsoft.Json.Converters
{
    /// <summary>
    /// A settable key and value pair, exposed to converters as a member.
    /// </summary>
    internal interface IEntityKeyMember
    {
        string Key { get; set; }
        object Value { get; set; }
    }
}
