/*
 * Workflow activity with one required email reference input; Execute passes the activity context
 * and ExecuteWorkflow to WorkerCodeActivity, and ExecuteWorkflow logs an informational message
 * through the worker's plugin manager.
 */
namespace ALVORIA.AE.Storage.Workflows
{
    using Microsoft.Crm.Sdk.Messages;
    using Microsoft.Xrm.Sdk;
    using Microsoft.Xrm.Sdk.Query;
    using Microsoft.Xrm.Sdk.Workflow;
    using ALVORIA.Configuration;
    using System;
    using System.Activities;

    /// <summary>
    /// this is a work flow activity
    /// </summary>
    public class RevertExtractionWorkflow : CodeActivity
    {
        [RequiredArgument]
        [Input("Revert attachment extraction for")]
        [ReferenceTarget("email")]
        public InArgument<EntityReference> BusinessEntity { get; set; }

        protected override void Execute(CodeActivityContext context)
        {
            new WorkerCodeActivity(context, ExecuteWorkflow);
        }

        public void ExecuteWorkflow(WorkerCodeActivity inWCA)
        {
            // The manager is read before the try so the catch below can still log through it.
            var pluginManager = inWCA.PluginManager;
            try
            {
                const string exceptionTopic = "ExecuteWorkflow";
                pluginManager.Information(exceptionTopic, "process ExecuteWorkflow finished (send)");
            }
            catch (Exception ex)
            {
                pluginManager.Error("ExecuteWorkflow failed", ex);

                // After logging, the failure is rethrown as InvalidPluginExecutionException with
                // the original as its inner exception, which is the type the platform reports as a
                // plugin failure.
                throw new InvalidPluginExecutionException("Failure", ex);
            }
        }
    }
}
