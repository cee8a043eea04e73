using ALVORIA.PluginBase;
using Microsoft.Xrm.Sdk;

namespace ChannelEntityPlugins.PluginBase
{
    /// <summary>
    /// A copy of a source entity held by a CrmProxy; reads and writes go to this copy, not to the
    /// source or the server.
    /// </summary>
    public class PluginEntity : Entity
    {
        public PluginManagement PluginManagement { get; set; }

        public PluginEntity(Entity inSource, PluginManagement inPM) : base(inSource.LogicalName, inSource.Id)
        {
            PluginManagement = inPM;
            foreach (var attribute in inSource.Attributes) Attributes.Add(attribute.Key, attribute.Value);
        }
    }
}
