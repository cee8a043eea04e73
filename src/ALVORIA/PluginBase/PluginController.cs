/*
 * Provides two abstract bases that share one prolog: one for plugins built from an
 * IServiceProvider and one for workflow activities built from a CodeActivityContext. Each
 * constructor asks PluginManagement's factory for a manager of type T, using the subclass's
 * ProductName and IsConfiguration. It then logs the resulting types and the context depth, and
 * refuses to continue when that depth exceeds MaxDepthFilter. Subclasses supply ExecutePlugin or
 * ExecuteWorkflow, which nothing here calls.
 */
namespace ALVORIA.PluginBase
{
    using Microsoft.Xrm.Sdk;
    using Microsoft.Xrm.Sdk.Query;
    using ALVORIA.CustomChannelManagement;
    using System;
    using System.Activities;

    /// <summary>
    /// implements prolog and epilog for wrapping a simplified process
    /// relies on T (PluginManagement) having the correct factory.
    /// factory obtains context, and creates the PluginManagement object which determines which function to execute
    /// </summary>
    public abstract class ExecuteHandler<T> where T : PluginManagement
    {
        /// <summary>
        /// the filter to block.
        /// </summary>
        public virtual int MaxDepthFilter { get; internal set; } = int.MaxValue;

        /// <summary>
        /// Read from the base constructor before any derived constructor body runs, so an override
        /// must not depend on fields set there; the same holds for IsConfiguration and
        /// MaxDepthFilter.
        /// </summary>
        public abstract string ProductName { get;                                 }

        public abstract bool IsConfiguration { get;                               }

        public abstract void ExecutePlugin();

        /// <summary>
        /// Set once by the constructor and exposed read-only through PluginManager.
        /// </summary>
        private T _pmBase = default(T);
        public T PluginManager
        {
            get
            {
                return _pmBase;
            }
        }

        /// <summary>
        /// creates the plugin manager and checks the context depth
        /// </summary>
        public ExecuteHandler(IServiceProvider serviceProvider)
        {
            try
            {
                _pmBase = PluginManagement.PluginManagementFactory<T>(serviceProvider, ProductName, IsConfiguration);
                PluginManager.Information("PluginManagementFactory has returned type of " + _pmBase?.GetType().FullName);
                PluginManager.Information("this is " + GetType().FullName);

                PluginManager.Information("ExecuteHandler", "ContextDepth : " + 
                    PluginManager.Context.Depth.ToString() + ", MaxDepthFilter of : " + MaxDepthFilter.ToString());
                // Only a depth strictly greater than the filter is rejected: with MaxDepthFilter
                // 1, a call at depth 1 passes and a nested call at depth 2 throws, while the
                // default int.MaxValue never blocks.
                if (PluginManager.Context.Depth > MaxDepthFilter)
                {
                    throw new InvalidPluginExecutionException("ExecuteHandler has exceeded its maximum depth setting of " + MaxDepthFilter.ToString());
                }
            }
            catch (InvalidPluginExecutionException)
            {
                // Rethrown as is so the depth-limit message, or one raised by the factory, reaches
                // the platform without being wrapped.
                throw;
            }
            catch (Exception ex)
            {
                // Logging is attempted, but any failure in it is swallowed, so the original
                // exception is the one wrapped and thrown below.
                try
                {
                    PluginManager.Error("ExecuteHandler.Exeute error", ex);
                }
                catch
                { }
                throw new InvalidPluginExecutionException("ExecuteHandler", ex);
            }
        }
    }

    /// <summary>
    /// Workflow counterpart of ExecuteHandler with the same prolog; here MaxDepthFilter has no
    /// setter, so only an override can change its default.
    /// </summary>
    public abstract class ExecuteWorkflowHandler<T> where T : PluginManagement
    {
        /// <summary>
        /// the filter to block.
        /// </summary>
        public virtual int MaxDepthFilter { get; } = int.MaxValue;

        public abstract string ProductName { get;                                 }

        public abstract bool IsConfiguration { get;                               }

        public abstract void ExecuteWorkflow();

        private T _pmBase = default(T);
        public T PluginManager
        {
            get
            {
                return _pmBase;
            }
        }

        
        /// <summary>
        /// creates the plugin manager and checks the context depth
        /// </summary>
        public ExecuteWorkflowHandler(CodeActivityContext executionContext)
        {
            try
            {
                // Uses the factory overload that takes the workflow context; the depth is then
                // checked against the manager's Context exactly as for plugins.
                _pmBase = PluginManagement.PluginManagementFactory<T>(executionContext, ProductName, IsConfiguration);
                PluginManager.Information("PluginManagementFactory has returned type of " + _pmBase?.GetType().FullName);
                PluginManager.Information("this is " + GetType().FullName);

                PluginManager.Information("ExecuteHandler", "ContextDepth : " +
                    PluginManager.Context.Depth.ToString() + ", MaxDepthFilter of : " + MaxDepthFilter.ToString());
                if (PluginManager.Context.Depth > MaxDepthFilter)
                {
                    throw new InvalidPluginExecutionException("ExecuteHandler has exceeded its maximum depth setting of " + MaxDepthFilter.ToString());
                }
            }
            catch (InvalidPluginExecutionException)
            {
                throw;
            }
            catch (Exception ex)
            {
                try
                {
                    PluginManager.Error("ExecuteHandler.Exeute error", ex);
                }
                catch
                { }
                throw new InvalidPluginExecutionException("ExecuteHandler", ex);
            }
        }
    }
}
