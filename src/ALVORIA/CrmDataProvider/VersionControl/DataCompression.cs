/*
 * Holds the build version string for data compression as a constant.
 */
namespace ALVORIA.CrmDataProvider.VersionControl
{
    public class DataCompression
    {
        /// <summary>
        /// buildversion
        /// </summary>
        public const string BuildVersion = "2020.1.*";
    }
}
