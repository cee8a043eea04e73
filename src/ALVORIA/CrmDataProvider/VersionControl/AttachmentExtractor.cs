namespace ALVORIA.CrmDataProvider.VersionControl
{
    /// <summary>
    /// holds versions for AttachmentExtractor
    /// </summary>
    public class AttachmentExtractor
    {
        public const string BuildVersion = "2020.22.*";

        /// <summary>
        /// Matches the start of BuildVersion only by hand. The WorkerPlugin finish log repeats the
        /// same number as literal text.
        /// </summary>
        public const string CoreVersion = "2020.22";
    }
}
