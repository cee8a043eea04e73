/*
 * Proxy for an alvoria_mkmultipartitem record; over the CrmProxy base it adds only the schema
 * name.
 */
using Microsoft.Xrm.Sdk;
using ALVORIA.CrmDataProvider;

namespace ALVORIA.Configuration
{
    public class MultiPartItemProxy : CrmProxy
    {
        public MultiPartItemProxy(PluginBase.PluginManagement inPM, Entity inSource) : base(inPM, inSource)
        {
        }

        protected override string SchemaName
        {
            get
            {
                return "alvoria_mkmultipartitem";
            }
        }
    }
}
