namespace ALVORIA.CrmDataProvider.VersionControl
{
    /// <summary>
    /// holds versions for PowerSearch
    /// </summary>
    public class PowerSearch
    {
        /// <summary>
        /// buildversion
        /// </summary>
        public const string BuildVersion = "2020.16.*";

        /// <summary>
        /// Fixed strings, independent of BuildVersion.
        /// </summary>
        public const string PluginConfigVersion = "2020.1";

        public const string PluginGlobalButtonVersion = "2020.3";
    }
}
