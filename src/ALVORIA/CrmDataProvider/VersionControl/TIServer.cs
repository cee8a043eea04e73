namespace ALVORIA.CrmDataProvider.VersionControl
{
    /// <summary>
    /// holds versions for TIServer
    /// </summary>
    public class TIServer
    {
        /// <summary>
        /// holds string for MajorVersion
        /// </summary>
        private const string majorVersion = "2020";

        /// <summary>
        /// holds string for MinorVersion
        /// </summary>
        private const string minorVersion = "7";

        public const string BuildVersion = CoreVersion + ".*";

        /// <summary>
        /// mainsolution
        /// </summary>
        public const string CoreVersion = majorVersion + "." + minorVersion;

        public const string AllEntitiesVersion = "2020.1";

        public const string OverviewVersion = "2020.1";
    }
}
