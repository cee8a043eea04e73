/*
 * Holds group calendar version strings as constants; BuildVersion is written out literally, not
 * derived from CoreVersion.
 */
namespace ALVORIA.CrmDataProvider.VersionControl
{
    public class GroupCalendar
    {
        /// <summary>
        /// build version
        /// </summary>
        public const string BuildVersion = "2020.8.*";

        public const string CoreVersion = "2020.2";

        public const string GroupCalendarServerWorkflowVersion = "2020.1";
    }
}
