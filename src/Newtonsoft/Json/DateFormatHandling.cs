using System.Security;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Utilities;

namespace Newtonsoft.Json
{
    /// <summary>
    /// Specifies how dates are formatted when writing JSON text.
    /// </summary>
    public enum DateFormatHandling
    {
        /// <summary>
        /// Dates are written in the ISO 8601 format, e.g. "2012-03-21T05:40Z".
        /// </summary>
        IsoDateFormat,
        /// <summary>
        /// Dates are written in the Microsoft JSON format, e.g. "\/Date(1198908717056)\/".
        /// </summary>
        MicrosoftDateFormat
    }
}
