/*
 * Checks how the channel manager reads plugin input. Parameters are converted to the requested
 * type, and proxies are built only for a Target of the matching entity. A collector proxy mixes
 * values from the Target with values fetched from the service.
 */
using ALVORIA.Configuration;
using ALVORIA.CustomChannelManagement;
using Microsoft.Xrm.Sdk;
using Stubs.Crm;
using System;
using Xunit;

namespace ALVORIA.Tests
{
    public class ProxyTests
    {
        private readonly OrganizationService service = new OrganizationService();

        private CustomChannelManager Manager(Entity target)
        {
            var platform = new ServiceProvider(service);
            platform.Context.InputParameters["Target"] = target;
            // Stored as a string so the first test shows InputParameter<int> converting it to 42.
            platform.Context.InputParameters["Count"] = "42";
            return new CustomChannelManager(platform);
        }

        [Fact]
        public void ParametersConvertAndProxiesOfOtherRecordsAreNull()
        {
            var manager = Manager(new Entity("contact", Guid.NewGuid()));

            Assert.Equal(42, manager.InputParameter<int>("Count"));
            Assert.Null(manager.GetProxyFromInputParameters<MultipartCollectorProxy>("Target"));
            Assert.Null(manager.GetProxyFromPreEntityImage<MultipartCollectorProxy>("PreImage"));
        }

        [Fact]
        public void ReadOnDemandFetchesWhatTheTargetLacksAndReloadAlwaysAsksTheServer()
        {
            var id = service.Create(new Entity("alvoria_mkmultipartcollector") { ["alvoria_threshold"] = 3, ["alvoria_name"] = "stored" });
            // The Target carries only a changed name, while the stored record also holds threshold
            // 3 and the name "stored".
            var proxy = Manager(new Entity("alvoria_mkmultipartcollector", id) { ["alvoria_name"] = "changed" })
                .GetProxyFromInputParameters<MultipartCollectorProxy>("Target");

            Assert.Equal("changed", proxy.ReadOnDemand<string>("alvoria_name"));
            Assert.Equal(3, proxy.ReadOnDemand<int>("alvoria_threshold"));
            Assert.Equal(3, proxy.ReadOnDemand<int>("alvoria_threshold", enforceRetrieveMultiple: true));
            // The upsert changes only the proxy's copy, which is why the reload below still
            // returns the stored 3.
            proxy.UpsertAttribute("alvoria_threshold", 9);
            Assert.Equal(9, proxy.Threshold);
            Assert.Equal(3, proxy.ReloadAttribute("alvoria_threshold"));
        }
    }
}
