/*
 * Update-step plug-in that builds a WorkerPlugin from the service provider with ExecutePlugin as
 * its delegate; ExecutePlugin calls UpdateMultiPartCollector with MultipartCollectorProxy on the
 * "Target" input.
 */
namespace ALVORIA.MultipartCollectorPlugin
{
    using Microsoft.Xrm.Sdk;
    using ALVORIA.Configuration;
    using System;

    public class MultipartCollectorUpdate : IPlugin
    {
        public void Execute(IServiceProvider serviceProvider)
        {
            new WorkerPlugin(serviceProvider, ExecutePlugin);
        }

        public void ExecutePlugin(WorkerPlugin inWP)
        {
            inWP.UpdateMultiPartCollector<MultipartCollectorProxy>("PostUpdateMultipartCollector", "Target");
        }
    }
}
