namespace ALVORIA.CrmDataProvider.VersionControl
{
    public class SmartBar
    {
        /// <summary>
        /// MinorVersion
        /// It is always Major + Minor = Official ScalVer Version 
        /// </summary>
        private const string minorVersion = "9";

        /// <summary>
        /// MajorVersion
        /// It is always Major + Minor = Official ScalVer Version 
        /// </summary>
        private const string majorVersion = "2020";

        public const string CoreVersion = majorVersion + "." + minorVersion;

        public const string BuildVersion = CoreVersion + ".*";

        public const string SmartBarServerDialogAllEntitiesVersion = "2020.1";
    }
}
