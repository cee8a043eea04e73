// Stand-in for the workflow runtime's System.Activities, which Mono lacks. It holds only the members
// that the plug-in assembly and its host code use, in the real API's shape: a WorkflowInvoker runs
// one CodeActivity with the host's extensions and input arguments.
using System.Activities.Hosting;
using System.Collections.Generic;
using System.Linq;

namespace System.Activities
{
    public abstract class Activity
    {
    }

    public abstract class CodeActivity : Activity
    {
        protected abstract void Execute(CodeActivityContext context);

        internal void Run(CodeActivityContext context)
        {
            Execute(context);
        }
    }

    public class ActivityContext
    {
        internal List<object> Extensions { get; } = new List<object>();

        public T GetExtension<T>() where T : class
        {
            return Extensions.OfType<T>().FirstOrDefault();
        }
    }

    public sealed class CodeActivityContext : ActivityContext
    {
    }

    public sealed class InArgument<T>
    {
        internal T Value { get; }

        public InArgument(T constValue)
        {
            Value = constValue;
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class RequiredArgumentAttribute : Attribute
    {
    }

    public sealed class WorkflowInvoker
    {
        private readonly CodeActivity workflow;

        public WorkflowInstanceExtensionManager Extensions { get; } = new WorkflowInstanceExtensionManager();

        public WorkflowInvoker(Activity workflow)
        {
            this.workflow = workflow as CodeActivity ?? throw new NotSupportedException("Only a CodeActivity can be run here.");
        }

        /// <summary>
        /// Each input is set on the activity's InArgument property of that name; the activity then
        /// runs once with a new instance of every extension.
        /// </summary>
        public IDictionary<string, object> Invoke(IDictionary<string, object> inputs)
        {
            foreach (var input in inputs)
            {
                var property = workflow.GetType().GetProperty(input.Key) ?? throw new ArgumentException("No argument named " + input.Key);
                property.SetValue(workflow, Activator.CreateInstance(property.PropertyType, input.Value));
            }
            var context = new CodeActivityContext();
            context.Extensions.AddRange(Extensions.Creators.Select(create => create()));
            workflow.Run(context);
            return new Dictionary<string, object>();
        }
    }
}

namespace System.Activities.Hosting
{
    public class WorkflowInstanceExtensionManager
    {
        internal List<Func<object>> Creators { get; } = new List<Func<object>>();

        public void Add<T>(Func<T> extensionCreationFunction) where T : class
        {
            Creators.Add(extensionCreationFunction);
        }
    }
}
