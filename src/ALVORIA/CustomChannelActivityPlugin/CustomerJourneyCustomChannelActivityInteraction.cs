/*
 * Plug-in entry that builds a WorkerPlugin from the service provider with ExecutePlugin as its
 * delegate; ExecutePlugin runs the document interaction step with
 * CustomerJourneyChannelActivityProxy on the "Target" input.
 */
namespace ALVORIA.CustomChannelActivityPlugin
{
    using Microsoft.Xrm.Sdk;
    using ALVORIA.Configuration;
    using System;

    public class CustomerJourneyCustomChannelActivityInteraction : IPlugin
    {
        public void Execute(IServiceProvider serviceProvider)
        {
            new WorkerPlugin(serviceProvider, ExecutePlugin);
        }

        public void ExecutePlugin(WorkerPlugin inWP)
        {
            inWP.CreateJourneyCustomChannelActivityDocumentInteraction<CustomerJourneyChannelActivityProxy>("CustomerJourneyCustomChannelActivityInteraction", "Target");
        }
    }
}
