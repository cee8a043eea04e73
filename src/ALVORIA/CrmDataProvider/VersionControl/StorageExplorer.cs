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

        /// <summary>
        /// Written as literals; the private major and minor constants do not feed into these
        /// values.
        /// </summary>
        public const string CoreVersion = "2020.1";

        public const string BuildVersion = "2020.1.*";
    }
}
