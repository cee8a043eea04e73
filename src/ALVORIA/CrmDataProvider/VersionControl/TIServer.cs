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

        /// <summary>
        /// Only majorVersion is joined in; ".7" is literal text, so changing minorVersion leaves
        /// this value as it is.
        /// </summary>
        public const string BuildVersion = majorVersion + ".7.*";

        /// <summary>
        /// mainsolution
        /// </summary>
        public const string CoreVersion = "2020.7";

        public const string AllEntitiesVersion = "2020.1";

        public const string OverviewVersion = "2020.1";
    }
}
