namespace ALVORIA.CrmDataProvider.VersionControl
{
    /// <summary>
    /// holds versions for DocumentsCorePack
    /// </summary>
    public class DocumentsCorePack
    {
        private const string majorVersion = "2020";

        private const string minorVersion = "125";

        public const string AutoMergeServiceVersion = "9.1.0.0";

        public const string DocumentsCorePackServerCoreVersion = "2020.2";

        public const string DocumentsCorePackServerJavaScriptVersion = "2020.1";

        public const string DocumentsCorePackServerJavaScriptInitialVersion = "1.0";

        public const string DocumentsCorePackServerConfigAllEntitiesVersion = "2020.1";

        public const string DocumentsCorePackServerAutoMergeGlobalButtonVersion = "2020.176";

        /// <summary>
        /// Built from majorVersion plus a literal "125"; minorVersion is not used.
        /// AutoMergeSolutionPrefix repeats both numbers as text, so these three constants change
        /// together.
        /// </summary>
        public const string AutoMergeSolutionVersion = majorVersion + ".125";

        public const string AutoMergeSolutionBuildVersion = majorVersion + ".125.*";

        public const string AutoMergeSolutionPrefix = "AM_2020_125";

        public const string AutoMergeOnlineServiceConfiguration = "2020.88.*";

        public const string AutoMergeOnlineServiceConfigurationAPI = "2020.10.*";
    }
}
