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

        /// <summary>
        /// Written as literals rather than joined from majorVersion and minorVersion, so editing
        /// those constants changes neither CoreVersion nor BuildVersion.
        /// </summary>
        public const string CoreVersion = "2020.9";

        public const string BuildVersion = "2020.9.*";

        public const string SmartBarServerDialogAllEntitiesVersion = "2020.1";
    }
}
