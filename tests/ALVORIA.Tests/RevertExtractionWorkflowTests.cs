/*
 * Runs the revert workflow activity through WorkflowInvoker with stub context, tracing and
 * service-factory extensions, then checks that the last traced line reports the workflow finished.
 */
using ALVORIA.AE.Storage.Workflows;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Workflow;
using Stubs.Crm;
using System;
using System.Activities;
using System.Collections.Generic;
using Xunit;

namespace ALVORIA.Tests
{
    public class RevertExtractionWorkflowTests
    {
        [Fact]
        public void RunsUnderTheWorkflowRuntimeAndTracesItsEnd()
        {
            var tracing = new TracingService();
            var invoker = new WorkflowInvoker(new RevertExtractionWorkflow());
            invoker.Extensions.Add<IWorkflowContext>(() => new Stubs.Crm.ExecutionContext());
            invoker.Extensions.Add<ITracingService>(() => tracing);
            invoker.Extensions.Add<IOrganizationServiceFactory>(() => new OrganizationServiceFactory(new OrganizationService()));

            // The extensions must be registered before Invoke, since the activity gets its
            // context, tracing and service from them at run time.
            invoker.Invoke(new Dictionary<string, object> { ["BusinessEntity"] = new EntityReference("email", Guid.NewGuid()) });

            Assert.EndsWith("process ExecuteWorkflow finished (send)", tracing.Lines[tracing.Lines.Count - 1]);
        }
    }
}
