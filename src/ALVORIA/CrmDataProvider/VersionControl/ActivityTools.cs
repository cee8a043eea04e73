namespace ALVORIA.CrmDataProvider.VersionControl
{
    public class ActivityTools
    {
        public const string BuildVersion = "2020.1.*";

        /// <summary>
        /// The older constants sit beside the ATNew set, and nothing here links them.
        /// </summary>
        public const string CoreVersion = "2015.1";

        public const string PluginCoreVersion = "2015.1";

        /// <summary>
        /// this is the new generation of activity tools, introduced with version 10540
        /// </summary>
        public const string CoreVersionATNew = "2020.15";

        /// <summary>
        /// this is the new generation of activity tools, introduced with version 10540
        /// </summary>
        public const string ConfigVersionATNew = "2020.2";

        /// <summary>
        /// this is the new generation of activity tools, introduced with version 10540
        /// </summary>
        public const string DemoFormsVersionATNew = "2020.1";

        /// <summary>
        /// this is the new generation of activity tools, introduced with version 10540
        /// </summary>
        public const string ExtensionVersionATNew = "2020.1";

        /// <summary>
        /// new builds to be used at customers since 10540
        /// </summary>
        public const string BuildVersionATNew = CoreVersionATNew + ".*";

        public const string PluginVersion = "2020.1";
    }
}
