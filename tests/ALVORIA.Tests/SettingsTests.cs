/*
 * Tests the manager's settings store, which is built from key records that hang under one settings
 * record created for each test. It covers reading and writing values, typed lookups with defaults,
 * name filters and a query that fails while being built. It also covers the debug records a plugin
 * run writes when the debugplugin key is true. Keys are always created before the manager that
 * should read them.
 */
using ALVORIA.CustomChannelActivityPlugin;
using ALVORIA.CustomChannelManagement;
using ALVORIA.PluginBase;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using Stubs.Crm;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace ALVORIA.Tests
{
    public class SettingsTests
    {
        private readonly OrganizationService service = new OrganizationService();
        private readonly Guid settings;

        public SettingsTests()
        {
            settings = service.Create(new Entity("alvoria_belmetix_settings") { ["alvoria_name"] = "DocumentsCorePack", ["alvoria_producttype"] = "server" });
        }

        /// <summary>
        /// Every key made here hangs under the settings record created in the constructor.
        /// </summary>
        private void Key(string name, string value)
        {
            service.Create(new Entity("alvoria_belmetix_key")
            {
                ["alvoria_name"] = name,
                ["alvoria_keyvalue"] = value,
                ["alvoria_belmetix_settingsid"] = new EntityReference("alvoria_belmetix_settings", settings)
            });
        }

        private CustomChannelManager Manager()
        {
            return new CustomChannelManager(new ServiceProvider(service));
        }

        [Fact]
        public void AStoredSettingIsReadBackByTheNextManager()
        {
            var setting = new PluginSetting { Name = "MaxItems", Value = "7", Parent = Manager() };
            // The first Update stores the setting and the second must change it, so a new manager
            // reads 42, not 7.
            Assert.True(setting.Update());
            setting.Value = "42";
            Assert.True(setting.Update());

            var next = Manager();

            Assert.True(next.HasSettings);
            // Lookup by the lowercase name still finds MaxItems, and GetValue<int> parses the
            // stored string.
            Assert.Equal("42", next["maxitems"]);
            Assert.Equal(42, next.GetValue<int>("MaxItems"));
        }

        [Fact]
        public void GetValueFallsBackToItsDefault()
        {
            Key("Broken", "many");
            var manager = Manager();

            // The stored "many" does not parse as an int, so the default is returned, just as it
            // is for a missing name.
            Assert.Equal(5, manager.GetValue("Broken", 5));
            Assert.Equal(5, manager.GetValue("Missing", 5));
            Assert.Equal("none", manager.GetValue("Missing", "none"));
        }

        [Fact]
        public void ExclusionsLeaveAllTheirNamesOutAndInclusionsMatchPatterns()
        {
            foreach (var name in new[] { "alpha", "beta", "debugplugin", "debugsql" }) Key(name, "1");
            var excluding = Manager();
            excluding.ExcludedSettingNames = new List<string> { "alpha", "beta" };
            var including = Manager();
            // The % in debug% works as a wildcard, matching both debug names and neither alpha nor
            // beta.
            including.IncludedSettingNames = new List<string> { "debug%" };

            Assert.Equal(new[] { "debugplugin", "debugsql" }, excluding.Settings.Select(s => s.Name).OrderBy(n => n));
            Assert.Equal(new[] { "debugplugin", "debugsql" }, including.Settings.Select(s => s.Name).OrderBy(n => n));
        }

        private class NameFilterFailsManager : CustomChannelManager
        {
            public NameFilterFailsManager(IServiceProvider serviceProvider) : base(serviceProvider) { }
            /// <summary>
            /// Throwing here makes the key query fail while it is being built.
            /// </summary>
            protected override FilterExpression NameFilter { get { throw new InvalidOperationException("name filter failed"); } }
        }

        [Fact]
        public void AQueryThatFailsToBuildReadsNoKeysOfAnotherProduct()
        {
            // This key sits under a second settings record of the same product type, and a manager
            // whose query failed must not have read it.
            var other = service.Create(new Entity("alvoria_belmetix_settings") { ["alvoria_name"] = "Other", ["alvoria_producttype"] = "server" });
            service.Create(new Entity("alvoria_belmetix_key") { ["alvoria_name"] = "foreign", ["alvoria_belmetix_settingsid"] = new EntityReference("alvoria_belmetix_settings", other) });
            var platform = new ServiceProvider(service);

            // The failure is caught: the manager reports no settings and traces the exception
            // message.
            Assert.False(new NameFilterFailsManager(platform).HasSettings);
            Assert.Contains(platform.Tracing.Lines, line => line.EndsWith("name filter failed"));
        }

        private void RunPlugin()
        {
            // A Target of another entity: the run does nothing but trace.
            Host.Run(new CustomerJourneyCustomChannelActivity(), service, new Entity("contact", Guid.NewGuid()));
        }

        [Fact]
        public void DebugPluginStoresTheTraceOfARun()
        {
            // Without the debugplugin key, the run stores no debug record.
            RunPlugin();
            Assert.Empty(service.All("alvoria_belmetixcom_debug"));

            Key("debugplugin", "true");
            RunPlugin();

            var debug = Assert.Single(service.All("alvoria_belmetixcom_debug"));
            // The name ends in the part number, which is _1 for a trace that fits in one record.
            Assert.Matches("^AEStoragePluginDebug_[0-9]+_1$", (string)debug["alvoria_name"]);
            Assert.Equal("AttachmentExtractor", debug["alvoria_product"]);
            Assert.Contains("Finished ExecutePlugin", (string)debug["alvoria_message"]);
        }

        [Fact]
        public void ALongTraceIsStoredInRecordsOfAtMost100000Characters()
        {
            Key("debugplugin", "true");
            var contact = service.Create(new Entity("contact"));
            // The 150000-character field is what pushes the trace past 100000 characters, so the
            // run writes two records.
            var configuration = service.Create(new Entity("alvoria_mkdocumentrequest") { ["alvoria_sortbyfield"] = new string('x', 150000) });
            var activity = new Entity("msdyncrm_customerjourneycustomchannelactivity", Guid.NewGuid())
            {
                ["msdyncrm_activityid"] = Guid.NewGuid().ToString(),
                ["msdyncrm_contact"] = new EntityReference("contact", contact),
                ["msdyncrm_entitytype"] = "alvoria_mkdocumentrequest",
                ["msdyncrm_entityid"] = configuration.ToString()
            };

            var platform = Host.Run(new CustomerJourneyCustomChannelActivity(), service, activity);

            var records = service.All("alvoria_belmetixcom_debug").OrderBy(r => (string)r["alvoria_name"]).ToList();
            Assert.Equal(2, records.Count);
            Assert.EndsWith("_1", (string)records[0]["alvoria_name"]);
            Assert.EndsWith("_2", (string)records[1]["alvoria_name"]);
            // The first part is cut at exactly 100000 characters, and the rest goes into the _2
            // record.
            Assert.Equal(100000, ((string)records[0]["alvoria_message"]).Length);
            // Joined in name order, the parts form the start of the traced lines, each line
            // followed by a newline.
            Assert.StartsWith(string.Concat(records.Select(r => r["alvoria_message"])), string.Join(Environment.NewLine, platform.Tracing.Lines) + Environment.NewLine);
        }
    }
}
