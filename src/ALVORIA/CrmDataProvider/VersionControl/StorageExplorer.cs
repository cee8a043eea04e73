namespace ALVORIA.CrmDataProvider.VersionControl
{
    /// <summary>
    /// holds versions for StorageExplorer
    /// </summary>
    public class StorageExplorer
    {
        /// <summary>
        ///  MinorVersion
        ///  It is always Major + Minor = Official ScalVer Version <remarks>such as Build.Revision</remarks>
        /// </summary>
        private const string minorVersion = "1";

        /// <summary>
        /// MajorVersion
        /// It is always Major + Minor = Official ScalVer Version
        /// </summary>
        private const string majorVersion = "2020";

        public const string CoreVersion = majorVersion + "." + minorVersion;

        public const string BuildVersion = CoreVersion + ".*";
    }
}
