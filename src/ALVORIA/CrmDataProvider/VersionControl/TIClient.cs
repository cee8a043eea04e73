namespace ALVORIA.CrmDataProvider.VersionControl
{
    /// <summary>
    /// holds versions for the Client (TIClient)
    /// </summary>
    public class TIClient
    {
        /// <summary>
        /// Major-Version, should never change
        /// </summary>
        public const string _major = "10";

        /// <summary>
        /// BuildVersion of the client (TIClient)
        /// Do not change it manually
        /// </summary>
        public const string BuildVersion = "10.10.*";
    }
}
