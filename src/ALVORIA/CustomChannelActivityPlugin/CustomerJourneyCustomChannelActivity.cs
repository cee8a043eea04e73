/*
 * Plugin whose Execute hands the service provider and ExecutePlugin to WorkerPlugin, which builds
 * a journey custom channel activity document request typed by CustomerJourneyChannelActivityProxy
 * from the "Target" input parameter.
 */
namespace ALVORIA.CustomChannelActivityPlugin
{
    using Microsoft.Xrm.Sdk;
    using ALVORIA.Configuration;
    using System;

    public class CustomerJourneyCustomChannelActivity : IPlugin
    {
        public void Execute(IServiceProvider serviceProvider)
        {
            new WorkerPlugin(serviceProvider, ExecutePlugin);
        }

        public void ExecutePlugin(WorkerPlugin inWP)
        {
            inWP.CreateJourneyCustomChannelActivityDocumentRequest<CustomerJourneyChannelActivityProxy>("PostCreateCustomerJourneyCustomChannelActivity", "Target");
        }
    }
}
