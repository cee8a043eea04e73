namespace ALVORIA.CrmDataProvider.VersionControl
{
    /// <summary>
    /// holds versions for InitParameters.cs
    /// </summary>
    public class InitParameters
    {
        /// <summary>
        /// Plain constant; nothing shown derives it from other versions.
        /// </summary>
        public const string CoreVersion = "2020.1.0.0";
    }

    /// <summary>
    /// holds versions for GeneralSolution.cs
    /// </summary>
    public class GeneralSolution
    {
        public const string CoreVersion = "2020.55";
    }
}
