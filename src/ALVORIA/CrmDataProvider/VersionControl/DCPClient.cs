using System;

namespace ALVORIA.CrmDataProvider.VersionControl
{
    /// <summary>
    /// BuildVersion repeats the _major value by hand rather than referencing it.
    /// </summary>
    public class DCPClient
    {
        /// <summary>
        ///  Major-Version, should never change
        /// </summary>
        public const string _major = "10";

        /// <summary>
        /// BuildVersion of the client (DocumentsCorePackClient)
        /// Do not change it manually
        /// </summary>
        public const string BuildVersion = "10.34.*";
    }
}
