// Stand-in for the platform's plug-in pipeline and workflow runtime services: the execution context,
// the tracing service, the organization service factory and the service provider they are handed in.
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Workflow;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Stubs.Crm
{
    public class ExecutionContext : IPluginExecutionContext, IWorkflowContext
    {
        public Guid UserId { get; } = Guid.NewGuid();
        /// <summary>
        /// Depth is always 1 and UserId is a new random id per context, not the calling user's.
        /// </summary>
        public int Depth { get; } = 1;
        public ParameterCollection InputParameters { get; } = new ParameterCollection();
        public ParameterCollection OutputParameters { get; } = new ParameterCollection();
        public EntityImageCollection PreEntityImages { get; } = new EntityImageCollection();

        /// <summary>
        /// These and the context members below throw here, where the platform fills them all in.
        /// </summary>
        public int Mode => throw new NotSupportedException();
        public int IsolationMode => throw new NotSupportedException();
        public string MessageName => throw new NotSupportedException();
        public string PrimaryEntityName => throw new NotSupportedException();
        public Guid? RequestId => throw new NotSupportedException();
        public string SecondaryEntityName => throw new NotSupportedException();
        public ParameterCollection SharedVariables => throw new NotSupportedException();
        public Guid InitiatingUserId => throw new NotSupportedException();
        public Guid BusinessUnitId => throw new NotSupportedException();
        public Guid OrganizationId => throw new NotSupportedException();
        public string OrganizationName => throw new NotSupportedException();
        public EntityImageCollection PostEntityImages => throw new NotSupportedException();
        public EntityReference OwningExtension => throw new NotSupportedException();
        public Guid CorrelationId => throw new NotSupportedException();
        public bool IsExecutingOffline => throw new NotSupportedException();
        public bool IsOfflinePlayback => throw new NotSupportedException();
        public bool IsInTransaction => throw new NotSupportedException();
        public Guid OperationId => throw new NotSupportedException();
        public DateTime OperationCreatedOn => throw new NotSupportedException();
        public Guid PrimaryEntityId => throw new NotSupportedException();
        public int Stage => throw new NotSupportedException();
        IPluginExecutionContext IPluginExecutionContext.ParentContext => throw new NotSupportedException();
        IWorkflowContext IWorkflowContext.ParentContext => throw new NotSupportedException();
        public string StageName => throw new NotSupportedException();
        public int WorkflowCategory => throw new NotSupportedException();
        public int WorkflowMode => throw new NotSupportedException();
    }

    public class TracingService : ITracingService
    {
        public List<string> Lines { get; } = new List<string>();

        public void Trace(string format, params object[] args)
        {
            Lines.Add(args.Length == 0 ? format : string.Format(format, args));
        }
    }

    public class OrganizationServiceFactory : IOrganizationServiceFactory
    {
        private readonly IOrganizationService service;

        public OrganizationServiceFactory(IOrganizationService service)
        {
            this.service = service;
        }

        public IOrganizationService CreateOrganizationService(Guid? userId)
        {
            // userId is ignored: every caller gets the one shared service, where the platform
            // gives a service that runs as the user asked for.
            return service;
        }
    }

    /// <summary>
    /// Hands a plug-in its context, tracing service and service factory, as the platform does.
    /// </summary>
    public class ServiceProvider : IServiceProvider
    {
        public ExecutionContext Context { get; } = new ExecutionContext();
        public TracingService Tracing { get; } = new TracingService();
        private readonly OrganizationServiceFactory factory;

        public ServiceProvider(IOrganizationService service)
        {
            factory = new OrganizationServiceFactory(service);
        }

        public object GetService(Type serviceType)
        {
            return new object[] { Context, Tracing, factory }.FirstOrDefault(serviceType.IsInstanceOfType);
        }
    }
}
