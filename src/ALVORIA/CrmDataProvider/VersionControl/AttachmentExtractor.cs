namespace ALVORIA.CrmDataProvider.VersionControl
{
    /// <summary>
    /// holds versions for AttachmentExtractor
    /// </summary>
    public class AttachmentExtractor
    {
        public const string BuildVersion = CoreVersion + ".*";

        /// <summary>
        /// The start of BuildVersion; the WorkerPlugin finish log shows it too.
        /// </summary>
        public const string CoreVersion = "2020.22";
    }
}
