/*
 * Keeps version strings as compile-time constants. AutoMergeSolutionVersion,
 * AutoMergeSolutionBuildVersion and AutoMergeSolutionPrefix are composed from the private
 * majorVersion and minorVersion, giving "2020.125", "2020.125.*" and "AM_2020_125". The other
 * constants are written out literally.
 */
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
        /// Built from majorVersion and minorVersion, like AutoMergeSolutionPrefix, so these three
        /// constants change together.
        /// </summary>
        public const string AutoMergeSolutionVersion = majorVersion + "." + minorVersion;

        /// <summary>
        /// The solution version followed by ".*", e.g. "2020.125.*".
        /// </summary>
        public const string AutoMergeSolutionBuildVersion = AutoMergeSolutionVersion + ".*";

        /// <summary>
        /// Underscores join the parts where the version uses dots, so the prefix is AM_2020_125.
        /// </summary>
        public const string AutoMergeSolutionPrefix = "AM_" + majorVersion + "_" + minorVersion;

        public const string AutoMergeOnlineServiceConfiguration = "2020.88.*";

        public const string AutoMergeOnlineServiceConfigurationAPI = "2020.10.*";
    }
}
