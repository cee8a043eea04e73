/*
 * Proxy for an alvoria_mkmultipartcollector record; its Threshold sets how many active items make
 * up one page when the collector is processed.
 */
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using ALVORIA.CrmDataProvider;

namespace ALVORIA.Configuration
{
    public class MultipartCollectorProxy : CrmProxy
    {
        public MultipartCollectorProxy(PluginBase.PluginManagement inPM, Entity inSource) : base(inPM, inSource)
        {
        }


        protected override string SchemaName
        {
            get
            {
                return "alvoria_mkmultipartcollector";
            }
        }


        public int Threshold
        {
            get
            {
                // Read through ReadOnDemand with false as its second argument.
                // ProcessMultiPartCollector compares the active item count with this value and
                // uses it as the page size.
                return ReadOnDemand<int>("alvoria_threshold", false);
            }
        }

    }
}
