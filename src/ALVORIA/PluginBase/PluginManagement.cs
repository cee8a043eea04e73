/*
 * Wraps the execution context of either a plugin or a workflow activity. Each constructor takes
 * the context, the tracing service and an organization service for the calling user from the host,
 * and every later trace call writes through that tracing service and also copies the line into
 * _internalTrace. On top of this the class reads typed input and output parameters and serves
 * named string settings. Settings load lazily on first access to Settings: SettingsID finds the
 * settings record named after ProductName, Query builds a key query scoped to it with optional
 * security and name filters, and RetrieveSettings fills the list that the indexer and GetValue
 * search by name, ignoring case.
 */
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using Microsoft.Xrm.Sdk.Workflow;
using System;
using System.Activities;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;

namespace ALVORIA.PluginBase
{
    public class PluginManagement
    {

        /// <summary>
        /// Printed by name, INF or ERR, in each trace prefix.
        /// </summary>
        public enum eMsgType
        {
            INF,  // INF
            ERR   // ERROR

        }
        /// <summary>
        /// Raised by the workflow constructor instead of throwing when its context is null. Being
        /// static, one handler serves every instance, and the instance passed to it has no Context,
        /// Service or TracingService set.
        /// </summary>
        public delegate void EmptyContextEvent(PluginManagement source);
        public static event EmptyContextEvent OnEmptyContext;

        public int MaxTraceEntryLength { get; set; } = 200000;

        /// <summary>
        /// Per-instance copy of every line sent to TracingService; nothing is added when
        /// TracingService is null.
        /// </summary>
        internal StringBuilder _internalTrace = new StringBuilder();
        /// <summary>
        /// Read by NameFilter when the settings query is built; a null list counts as empty.
        /// </summary>
        public List<string> ExcludedSettingNames { get; set; }

        // Define parameters to setting include/exclude settings
        public List<string> IncludedSettingNames { get; set; }
        /// <summary>
        /// Set by both constructors: to the IWorkflowContext extension on the workflow path and to
        /// the IPluginExecutionContext service on the plugin path.
        /// </summary>
        public IExecutionContext Context { get; set; }

        public IPluginExecutionContext PluginContext { get; set; }

        public CodeActivityContext CodeActivityContext { get; set; }

        public IWorkflowContext WorkFlowContext { get; set; }

        public IOrganizationService Service { get; set; }

        public ITracingService TracingService { get; set; }

        /// <summary>
        /// Chooses which of the two security filter hooks Query attaches.
        /// </summary>
        public bool IsConfigurationPlugin { get; set; }
        public string ProductName { get; set; }
        List<PluginSetting> _settings = null;
        /// <summary>
        /// The list is created before RetrieveSettings runs and RetrieveSettings catches its own
        /// errors, so a failed load leaves an empty list that later reads do not retry.
        /// </summary>
        public List<PluginSetting> Settings
        {
            get
            {
                // Retrieve Settings beloning to this plugin assembly
                if (_settings == null)
                {
                    _settings = new List<PluginSetting>();
                    RetrieveSettings();
                }

                return _settings;
            }
        }
        /// <summary>
        /// Columns read for each key record; PluginSetting.Update also uses them when it retrieves
        /// a record before writing its value.
        /// </summary>
        internal readonly ColumnSet SettingsKeyColumns = new ColumnSet("alvoria_keyvalue", "alvoria_belmetix_keyid", "alvoria_name");

        public string PluginName { get; set; }
        #region Trace Methods


        /// <summary>
        /// Each line gets a prefix holding the local time to the millisecond, the message type and
        /// the method name right-aligned in 25 characters; a longer name is not cut. For
        /// 'RetrieveSettings' (16 characters) the name gets 9 leading spaces. The message follows
        /// the closing bracket with no space. When TracingService is null nothing is written
        /// anywhere.
        /// </summary>
        private void Trace(string inMethod, String inMsg, eMsgType inType)
        {
            try
            {
                if (TracingService != null)
                {
                    var prefix = "[" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff") + "|" + inType.ToString() + "| " + inMethod.PadLeft(25) + "]";

                    TracingService.Trace(prefix + inMsg);


                    this._internalTrace?.AppendLine(prefix + inMsg);

                }
            }
            catch (Exception ex)
            {
                TracingService.Trace("ctor::PluginManagementTrace failure " + ex.Message);
            }
        }
        /// <summary>
        /// Without a PluginName the method field reads 'PLUGIN'.
        /// </summary>
        public void Information(string inMsg)
        {
            Trace(PluginName ?? "PLUGIN", inMsg, eMsgType.INF);
        }
        public void Information(string inMethod, string inMsg)
        {
            Trace(inMethod, inMsg, eMsgType.INF);
        }
        public void Error(string inMsg, System.Exception ex)
        {
            Error(PluginName ?? "PLUGIN", inMsg, ex);
        }
        /// <summary>
        /// Writes the message, then the stack trace of the outermost exception only, then the
        /// message of that exception and of each inner exception from outer to inner, each as its
        /// own ERR line.
        /// </summary>
        public void Error(string inMethod, string inMsg, System.Exception ex)
        {
            Trace(inMethod, inMsg, eMsgType.ERR);
            Trace(inMethod, "-- Stack --", eMsgType.ERR);
            Trace(inMethod, ex.StackTrace, eMsgType.ERR);
            Trace(inMethod, "-- Exception --", eMsgType.ERR);

            while (ex != null)
            {
                Trace(inMethod, ex.Message, eMsgType.ERR);
                ex = ex.InnerException;
            }
            Trace(inMethod, "-- Exception end --", eMsgType.ERR);
        }
        #endregion


        /// <summary>
        /// Returns the stored value as is when its runtime type is assignable to T; otherwise it
        /// converts the value's text with T's TypeConverter, so for T = int a stored string '42'
        /// becomes 42. A missing name, a null stored value, or a cast or conversion that throws
        /// gives default(T), and a failure is also logged.
        /// </summary>
        public T InputParameter<T>(string inParameterName)
        {
            try
            {
                this.Information("InputParameter<T>", "Retrieve " + inParameterName + " as " + typeof(T).FullName);

                if (this.Context.InputParameters.Contains(inParameterName))
                {
                    var convertable = this.Context.InputParameters[inParameterName];

                    if (convertable != null)
                    {
                        this.Information("return InputParameter<T>", convertable.GetType().FullName);

                        if (!typeof(T).IsAssignableFrom(convertable.GetType()))
                        {
                            this.Information("Invoking parser");
                            TypeConverter tc = TypeDescriptor.GetConverter(typeof(T));
                            return (T)tc.ConvertFromString(convertable?.ToString());
                        }
                    }


                    return (T)convertable;
                }
            }
            catch (Exception ex)
            {
                this.Error(inParameterName + " failed to convert to " + typeof(T).FullName, ex);
            }
            return default(T);
        }
        /// <summary>
        /// Unlike InputParameter no conversion is tried: a value whose type does not cast to T
        /// throws inside the try and is logged, giving default(T), as does a missing name.
        /// </summary>
        public T OutputParameter<T>(string inParameterName)
        {
            try
            {
                this.Information("OutputParameter<T>", "Retrieve " + inParameterName + " as " + typeof(T).FullName);

                if (this.Context.OutputParameters.Contains(inParameterName))
                {
                    var retval = this.Context.OutputParameters[inParameterName];
                    if (retval != null) this.Information("OutputParameters<T>", retval.GetType().FullName);
                    return (T)retval;
                }
            }
            catch (Exception ex)
            {
                this.Error(inParameterName + " failed to convert to " + typeof(T).FullName, ex);
            }
            return default(T);
        }
        /// <summary>
        /// Context and WorkFlowContext both come from the same IWorkflowContext extension, and the
        /// organization service acts as Context.UserId. With a null context, a registered
        /// OnEmptyContext handler replaces the exception, and construction goes on to set
        /// ProductName and IsConfigurationPlugin with no service available.
        /// </summary>
        protected PluginManagement(CodeActivityContext executionContext, string inProductName, bool isConfigurationPlugin)
        {
            if (executionContext == null)
            {
                if (OnEmptyContext != null) OnEmptyContext(this);
                else throw new InvalidPluginExecutionException("No executionContext");
            }
            else
            {
                Context = executionContext.GetExtension<IWorkflowContext>();
                TracingService = executionContext.GetExtension<ITracingService>();
                CodeActivityContext = executionContext;
                WorkFlowContext = executionContext.GetExtension<IWorkflowContext>();
                IOrganizationServiceFactory factory = executionContext.GetExtension<IOrganizationServiceFactory>();
                this.Information("ctor::PluginManagement", "Create IWorkflowContext service for user " + Context.UserId.ToString());
                Service = factory.CreateOrganizationService(this.Context.UserId);


            }
            IsConfigurationPlugin = isConfigurationPlugin;
            ProductName = inProductName;
            this.Information("ctor::PluginManagement", "Connected ProductName / IsConfigurationPlugin" + ProductName + "/" + IsConfigurationPlugin);
        }
        /// <summary>
        /// A failure while reading the services or creating the organization service, for example
        /// when the provider returns no execution context, is traced and rethrown as an
        /// InvalidPluginExecutionException that wraps the cause. ProductName and
        /// IsConfigurationPlugin are set only after the service exists.
        /// </summary>
        protected PluginManagement(IServiceProvider serviceProvider, string inProductName, bool isConfigurationPlugin)
        {
            try
            {
                Context = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
                TracingService = (ITracingService)serviceProvider.GetService(typeof(ITracingService));
                IOrganizationServiceFactory factory = (IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory));
                this.Information("ctor::PluginManagement", "Create IServiceProvider service for user " + Context.UserId.ToString());
                Service = factory.CreateOrganizationService(Context.UserId);
                IsConfigurationPlugin = isConfigurationPlugin;
                ProductName = inProductName;
                this.Information("ctor::PluginManagement", "Connected ProductName / IsConfigurationPlugin" + ProductName + "/" + IsConfigurationPlugin);
            }
            catch (Exception ex)
            {
                Error("ctor::PluginManagement", ex);
                throw new InvalidPluginExecutionException("ctor::PluginManagement failed", ex);
            }

        }

        /// <summary>
        /// Indexer
        /// </summary>
        /// <param name="inSettingsName"></param>
        /// <returns></returns>
        public string this[string inSettingsName]
        {
            // Returns the Value of the first loaded setting whose name matches ignoring case, or
            // null when none matches or the lookup throws; the first read also triggers the
            // settings load. A setting with a null Name is compared as '__INVALID_KEY_NAME__', so
            // Equals is never called on null.
            get
            {
                try
                {
                    var founded = Settings.Where(sk => (sk.Name ?? "__INVALID_KEY_NAME__").Equals(inSettingsName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                    if (founded != null)
                    {
                        this.Information("PluginManagement.this", inSettingsName + ":" + founded.Value);
                        return founded.Value;

                    }
                    else
                        this.Information("PluginManagement.this", inSettingsName + ": NULL");

                }
                catch (Exception ex)
                {
                    this.Error("PluginManagement.this failed", ex);
                }
                return null;
            }
        }
        /// <summary>
        /// Non-string types are parsed from the stored text by T's TypeConverter, so for T = bool a
        /// stored 'true' becomes true. A missing setting or a failed conversion returns
        /// inDefaultValue, which itself defaults to default(T). The non-string path reads the
        /// indexer twice, once for the trace line and once for the conversion.
        /// </summary>
        public T GetValue<T>(string inSettingsName, T inDefaultValue = default(T))
        {
            try
            {
                Information("PluginManagement.GetValue", "Get setting " + inSettingsName + " as " + typeof(T).FullName);

                if (typeof(T) == typeof(string))
                {
                    Information("PluginManagement.GetValue", "as string");
                    // A missing setting makes this throw; the outer empty catch then returns
                    // inDefaultValue.
                    var retval = this[inSettingsName].ToString();
                    return (T)(object)retval;
                }
                else
                {
                    try
                    {
                        // A missing setting throws here, inside the inner try, so inDefaultValue
                        // is returned.
                        Information("PluginManagement.GetValue", "get converter for value " + this[inSettingsName].ToString());

                        TypeConverter tc = TypeDescriptor.GetConverter(typeof(T));
                        var retval = tc.ConvertFromString(this[inSettingsName].ToString());

                        return (T)retval;

                    }
                    catch
                    {
                        Information("PluginManagement.GetValue", inSettingsName + " failed to convert");
                        return inDefaultValue;
                    }
                }
            }
            catch
            {
            }

            return inDefaultValue;
        }

        /// <summary>
        /// Clears the list and refills it from one RetrieveMultiple with Query. A failure building
        /// or running that query is logged and leaves the list empty, while a failure on a single
        /// record only skips that record. Null stored values become empty strings, and each setting
        /// keeps this manager as Parent so PluginSetting.Update can write back. The loop adds to
        /// _settings, which the Settings getter creates before calling here.
        /// </summary>
        private void RetrieveSettings()
        {
            this.Information("RetrieveSettings", "Start");

            if (_settings != null) _settings.Clear();
            try
            {
   
                EntityCollection settings = this.Service.RetrieveMultiple(this.Query);

                foreach (Entity ent in settings.Entities)
                {
                    try
                    {
       
                        // If two records share a name, ignoring case, only the first one returned
                        // is kept. A record with no alvoria_name throws and is skipped by the
                        // inner catch.
                        var exists = this._settings.Where(sk => (sk.Name ?? "__INVALID_KEY_NAME__").Equals(ent["alvoria_name"].ToString(), StringComparison.OrdinalIgnoreCase)).FirstOrDefault();

                        if (exists == null)
                        {
                            var newsetting = new PluginSetting()
                            {
                                Id = ent.Id,
                                Name = ent["alvoria_name"].ToString(),
                                Value = ent.GetAttributeValue<string>("alvoria_keyvalue") ?? "",
                                Parent = this
                            };
                          
                            this._settings.Add(newsetting);
                        }
                    }
                    catch (Exception ex)
                    {

                        this.Error("Error on retrieving setting", ex);
                    }

                }
            }
            catch (Exception ex)
            {
                this.Error("Error on retrieving setting", ex);

            }


        }


        Guid _settingsID = Guid.Empty;
        /// <summary>
        /// Looks for a settings record named ProductName with product type 'server' and takes the
        /// first row returned. A found id is cached; when none is found the id stays Guid.Empty and
        /// every later read repeats the query.
        /// </summary>
        public Guid SettingsID
        {
            get
            {
                if (_settingsID == Guid.Empty)
                {

                    Information("Retrieve SettingsID", "Start for " + this.ProductName);
                    QueryExpression queryTemplate = new QueryExpression("alvoria_belmetix_settings");
                    queryTemplate.ColumnSet = new ColumnSet("alvoria_belmetix_settingsid");
                    queryTemplate.Criteria.AddCondition("alvoria_name", ConditionOperator.Equal, ProductName);

                    // Only one type of settings for the moment
                    queryTemplate.Criteria.AddCondition("alvoria_producttype", ConditionOperator.Equal, "server");

                    var scRetrieved = this.Service.RetrieveMultiple(queryTemplate);
                    if (scRetrieved.Entities.Count > 0)
                        _settingsID = scRetrieved[0].Id;

                    Information("SettingsID : " + _settingsID);
                }
                return _settingsID;
            }
        }

        /// <summary>
        /// Built fresh on each read. At the top level its parts are ANDed: the security hook for
        /// the current mode, then the name filter, then the condition tying keys to SettingsID.
        /// Reading it triggers the SettingsID lookup.
        /// </summary>
        protected virtual QueryExpression Query
        {
            get
            {
                this.Information("prop::Query", "Start");

                QueryExpression queryCompatSettingskey = new QueryExpression("alvoria_belmetix_key");
                try
                {
                    queryCompatSettingskey.ColumnSet = this.SettingsKeyColumns;

                    FilterExpression securityFilter = null;

                    // The mode only chooses which hook is consulted, and both hooks return null in
                    // this class, so no security filter is added unless a subclass overrides them.
                    if (this.IsConfigurationPlugin)
                    {
                        this.Information("prop::Query", "get _queryConfigFilter");

                        securityFilter = this._queryConfigFilter;
                        if (securityFilter != null)
                        {
                            this.Information("prop::Query", "Attach _queryConfigFilter");
                            queryCompatSettingskey.Criteria.AddFilter(securityFilter);
                        }
                    }
                    else
                    {
                        this.Information("prop::Query", "get _queryNonConfigFilter");
                        securityFilter = _queryNonConfigFilter;
                        if (securityFilter != null)
                        {
                            this.Information("prop::Query", "Attach _queryNonConfigFilter");
                            queryCompatSettingskey.Criteria.AddFilter(securityFilter);
                        }
                    }
                    securityFilter = this.NameFilter;

                    if (securityFilter != null)
                    {
                        this.Information("prop::Query", "Attach NameFilter");
                        queryCompatSettingskey.Criteria.AddFilter(securityFilter);
                    }

                    this.Information("prop::Query", "Append parent relation");

                    // When no settings record was found the id is Guid.Empty, so this condition
                    // matches no key and the settings list stays empty.
                    queryCompatSettingskey.Criteria.AddCondition("alvoria_belmetix_settingsid", ConditionOperator.Equal, this.SettingsID);

                    this.Information("prop::Query", "return query");

                }
                catch (Exception)
                {
                    // If building the query fails, the error goes on to the caller, so a query
                    // that may lack the parent condition is never run.
                    this.Information("prop::Query", "booboo");
                    throw;
                }
                return queryCompatSettingskey;


            }
        }
        protected virtual FilterExpression NameFilter
        {
            get
            {
                this.Information("NameFilter", "Build NameFilter");
                // Exclusions must all hold, so their conditions are ANDed; inclusions are ORed.
                FilterExpression filter = new FilterExpression(LogicalOperator.And);


                foreach (var inName in this.ExcludedSettingNames ?? new List<string>())
                {
                    this.Information("NameFilter", " ExcludedSettings : " + (inName.Contains("%") ? ConditionOperator.NotLike : ConditionOperator.NotEqual) + " " + inName);
                    // A name containing '%' is matched as a pattern, so 'mail%' excludes every
                    // name starting with 'mail'; any other entry excludes only that exact name.
                    filter.AddCondition("alvoria_name", inName.Contains("%") ? ConditionOperator.NotLike : ConditionOperator.NotEqual, new object[] { inName });

                }
                // Exclusions take precedence: when at least one exists, the inclusion list is
                // ignored entirely.
                if (filter.Conditions.Count > 0) return filter;

                filter.FilterOperator = LogicalOperator.Or;
                // The still-empty filter is reused and switched to Or, so a key passes when its
                // name matches any included entry, again with '%' entries matched as patterns.
                foreach (var inName in this.IncludedSettingNames ?? new List<string>())
                {
                    this.Information("NameFilter", " IncludedSetting : " + (inName.Contains("%") ? ConditionOperator.Like : ConditionOperator.Equal) + " " + inName);

                    filter.AddCondition("alvoria_name", inName.Contains("%") ? ConditionOperator.Like : ConditionOperator.Equal, new object[] { inName });
                }
                if (filter.Conditions.Count > 0) return filter;

                this.Information("NameFilter", "No filter active");

                // Null makes Query add no name condition, so every key of the settings record is
                // loaded.
                return null;
            }
        }
        /// <summary>
        /// Both hooks return null here; a subclass overrides them to give Query a security filter
        /// for configuration or non-configuration use.
        /// </summary>
        protected virtual FilterExpression _queryConfigFilter
        {
            get
            {
                return null;
            }
        }
        protected virtual FilterExpression _queryNonConfigFilter
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Reading this loads the settings if they are not loaded yet.
        /// </summary>
        public bool HasSettings { get { return Settings.Count > 0; } }



        /// <summary>
        /// Looks for a public constructor taking only a CodeActivityContext. inProductName and
        /// inIsConfiguration are not passed on, so the subclass constructor supplies its own
        /// values, as CustomChannelManager does with fixed ones.
        /// </summary>
        public static T PluginManagementFactory<T>(System.Activities.CodeActivityContext inExecutionContext, string inProductName, bool inIsConfiguration) where T : PluginManagement
        {
            ConstructorInfo ci = typeof(T).GetConstructor(new Type[] { typeof(CodeActivityContext) });

            return InvokeCi<T>(ci, new object[] { inExecutionContext }, inExecutionContext?.GetExtension<ITracingService>());

        }


        /// <summary>
        /// Same as the workflow factory, but for a constructor taking only an IServiceProvider; the
        /// tracing service is read from the provider only to report a constructor failure.
        /// </summary>
        public static T PluginManagementFactory<T>(IServiceProvider inServiceProvider,string inProductName, bool inIsConfiguration) where T : PluginManagement
        {
            ConstructorInfo ci = typeof(T).GetConstructor(new Type[] { typeof(IServiceProvider) });
            return InvokeCi<T>(ci, new object[] { inServiceProvider }, (ITracingService)inServiceProvider.GetService(typeof(ITracingService)));

        }

        /// <summary>
        /// Returns null when there is no matching constructor. A failed construction is traced
        /// and thrown on as an InvalidPluginExecutionException that carries its cause.
        /// </summary>
        private static T InvokeCi<T>(ConstructorInfo ci, object[] parameters, ITracingService inTrace) where T : PluginManagement
        {
            if (ci != null)
            {
                try
                {
                    T retval = default(T);
                    try
                    {
                        retval = (T)ci.Invoke(parameters);
                    }
                    catch (Exception constructorEx)
                    {
                        // Reflection reports a constructor failure wrapped in a
                        // TargetInvocationException; its message is traced here before the rethrow
                        // reaches the outer catch.
                        inTrace?.Trace("Invoke constructor error " + constructorEx.Message);
                        throw;
                    }
                    retval.Information("Returning instance of " + retval?.ToString());

                    return retval;
                }
                catch (Exception ex)
                {
                    // Taking InnerException when present puts the constructor's own message, not
                    // the reflection wrapper's, into the new exception.
                    throw new InvalidPluginExecutionException("Invoke constructor error " + (ex.InnerException ?? ex).Message, ex);
                }
            }
            return null;

        }




    }
}
