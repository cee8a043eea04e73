/*
 * Plugin and workflow entry objects that run a supplied delegate as soon as they are constructed,
 * plus the handlers those delegates call. WorkerPlugin wraps any failure in
 * InvalidPluginExecutionException. When the debugplugin setting is "true", it also writes its
 * internal trace into debug records in chunks. CreateJourneyCustomChannelActivityDocumentRequest
 * reads an activity's configuration record, copies or transforms its attributes into a new
 * automerge working item, and creates that item. UpdateMultiPartCollector counts a collector's
 * active items and, once Threshold is reached, handles them in pages: a task per page, each item
 * deactivated and a delivered interaction posted for its journey activity.
 */
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Query;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ALVORIA.Configuration;
using ALVORIA.CrmDataProvider.VersionControl;
using ALVORIA.CustomChannelManagement;
using ALVORIA.PluginBase;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ALVORIA.Configuration
{
    /// <summary>
    /// Its whole work happens inside the constructor. Every method here goes through PluginManager
    /// for logging, settings and the organization service.
    /// </summary>
    public class WorkerPlugin : ExecuteHandler<CustomChannelManager>
    {
        public override string ProductName { get { return "DocumentsCorePack"; } }
        public override bool IsConfiguration { get { return false; } }

        /// <summary>
        /// Set once by the constructor; ExecutePlugin does nothing while it is null.
        /// </summary>
        public Action<WorkerPlugin> ExecutePluginHandler { get; private set; }
        /// <summary>
        /// Passes this instance to the handler, so the handler can call the internal methods below
        /// with this plugin's PluginManager.
        /// </summary>
        public override void ExecutePlugin()
        {
            PluginManager.Information($"ExecutePlugin: {this.ExecutePluginHandler?.ToString()}");
            this.ExecutePluginHandler?.Invoke(this);
        }

        /// <summary>
        /// Constructing the object is the plugin run: the handler is assigned and invoked at once.
        /// Any exception comes back as InvalidPluginExecutionException with the original as inner
        /// exception, and the finally block still saves the trace.
        /// </summary>
        public WorkerPlugin(IServiceProvider context, Action<WorkerPlugin> inExecuteWorkerPlugin) : base(context)
        {
            PluginManager.Information($"Assign ExecutePlugin: {this.ExecutePluginHandler?.ToString()}");

            this.ExecutePluginHandler = inExecuteWorkerPlugin;

            try
            {
                this.ExecutePlugin();
            }
            catch (Exception ex)
            {
                throw new InvalidPluginExecutionException(ex.Message, ex);
            }
            finally
            {
                // The empty catch keeps a failure while saving the trace from replacing the
                // handler's result or exception, which an exception thrown out of finally would
                // do.
                try
                {
                    PluginManager.Information("Finished ExecutePlugin : " + AttachmentExtractor.CoreVersion + "@it.1");
                    // The trace is saved only when Eq reports the debugplugin setting equal to
                    // "true".
                    var debug = PluginManager["debugplugin"];
                    if (debug.Eq("true"))
                    {
                        // Most characters stored in one debug record's message; a longer trace is
                        // split across several records.
                        int maxSize = 100000;
                        // The tick count makes the prefix distinct per run, and the loop appends
                        // 1, 2, 3 and so on, so all chunks of one trace share a prefix and carry
                        // their sequence number.
                        string sharedName = $"AEStoragePluginDebug_{DateTime.UtcNow.Ticks}_";

                        var log = PluginManager._internalTrace?.ToString();

                        // A null, empty or whitespace trace writes no record.
                        if (!string.IsNullOrWhiteSpace(log))
                        {
                            int i = 1;
                            // Example: a 250000-character trace gives record _1 and record _2 with
                            // 100000 characters each, then _3 with the last 50000. Setting log to
                            // null after the short chunk ends the loop.
                            while (log != null)
                            {
                                var debugEntity = new Entity("alvoria_belmetixcom_debug");
                                debugEntity.Attributes.Add("alvoria_name", $"{ sharedName }{i}");
                                debugEntity.Attributes.Add("alvoria_product", "AttachmentExtractor");
                                if (log.Length <= maxSize)
                                {
                                    debugEntity.Attributes.Add("alvoria_message", log);
                                    log = null;
                                }
                                else
                                {
                                    debugEntity.Attributes.Add("alvoria_message", log.Substring(0, maxSize));
                                    log = log.Substring(maxSize);
                                }

                                PluginManager.Service.Create(debugEntity);
                                i++;
                            }
                        }
                    }
                }
                catch { }
            }
        }

        #region Custom Plugins
        /// <summary>
        /// Sends a keyword interaction with trigger keyword "command1" for the activity found under
        /// the named input parameter, but only when that proxy is a
        /// CustomerJourneyChannelActivityProxy.
        /// </summary>
        internal void CreateJourneyCustomChannelActivityDocumentInteraction<T>(string inPluginName, string inParameterName) where T : CrmProxy
        {
            try
            {
                PluginManager.Information("CreateJourneyCustomChannelActivityDocumentRequest");
                var targetProxy = PluginManager.GetProxyFromInputParameters<T>(inParameterName);

                if (targetProxy != null)
                {
                    // The as-cast yields null for any other proxy type, and the null-conditional
                    // call then leaves interactionRequest null, so nothing is executed.
                    var journeyActivity = targetProxy as CustomerJourneyChannelActivityProxy;

                    var interactionRequest =
                        journeyActivity?.CreateInteraction(
                            CustomerJourneyChannelActivityProxy.eActivityResponseType.keyword,
                            "command1");

                    if (interactionRequest != null)
                    {
                        PluginManager.Service.Execute(interactionRequest);

                        PluginManager.Information("created delivered interaction");
                    }
                }
            }

            catch (Exception ex)
            {
                // Failures from the lookup or the request come back as
                // InvalidPluginExecutionException, keeping the original as inner exception.
                throw new InvalidPluginExecutionException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Produces JSON with the keys message, reference_id and success from the JsonProperty
        /// attributes. reference_id is Required.Always, so Json.NET refuses to serialize the
        /// response when referenceId is null.
        /// </summary>
        protected static string GetResponseJson(bool success, string referenceId, string message = "")
        {
            ProcessProxyRequestResponse response = new ProcessProxyRequestResponse()
            {
                Message = message,
                ReferenceId = referenceId,
                Success = success
            };

            return JsonConvert.SerializeObject(response);
        }

        /// <summary>
        /// Keys left out entirely when a configuration record is copied into an automerge working
        /// item.
        /// </summary>
        public static List<string> _cloneAttributeFilter = new List<string>()
        {
            "alvoria_mkdocumentrequestid",
            "organizationid"
        };

        /// <summary>
        /// Keys whose value is the name of a field on the contact; TransformAttribute replaces that
        /// name with the field's value read from the contact.
        /// </summary>
        public static List<string> _transformAttributeFilter = new List<string>()
        {
            "alvoria_sortbyfield"
        };


        /// <summary>
        /// Reads one field from the referenced record and returns it as a string. Integer types are
        /// left-padded with zeros to 20 characters, which fits the largest ulong, so 42 becomes
        /// eighteen zeros followed by 42, and so is the value of a choice. Dates become the tick
        /// count of the UTC time, a currency its amount and a lookup the name of its record.
        /// Returns null when the field is absent or the retrieve fails.
        /// </summary>
        private object TransformAttribute(string inFieldName, EntityReference inSource)
        {
            try
            {
                // Only the named column is requested, so Contains is false when the field has no
                // value on that record.
                var target = PluginManager.Service.Retrieve(inSource.LogicalName, inSource.Id, new ColumnSet(inFieldName));

                if (target.Contains(inFieldName))
                {
                    var attval = target[inFieldName];
                    // A choice or currency sorts by its value, and a lookup by its name.
                    if (attval is OptionSetValue) attval = ((OptionSetValue)attval).Value;
                    else if (attval is Money) attval = ((Money)attval).Value;
                    else if (attval is EntityReference) attval = ((EntityReference)attval).Name;

                    // A Money amount is a decimal, not one of these types, so it is not padded and
                    // falls through to ToString below.
                    if ((attval is ushort) || (attval is uint) || (attval is ulong) || (attval is short) || (attval is int) || (attval is long))
                        return attval.ToString().PadLeft(20, '0');
                    else if (attval is DateTime)
                    {
                        var result = (DateTime)attval;
                        // ToUniversalTime treats a value of Unspecified kind as local time before
                        // converting it.
                        result = result.ToUniversalTime();

                        return result.Ticks.ToString();
                    }

                    return attval.ToString();
                }

            }
            catch { }

            // Reached when the column is absent or when anything in the try throws, including a
            // null inSource; the caller then drops the attribute.
            return null;
        }


        /// <summary>
        /// Creates an alvoria_automergeworkingitems record from the activity's configuration
        /// record. The configuration record is fully retrieved. Its attributes are copied or
        /// transformed. The item also gets a batch size, a primary record URL built from the
        /// contact id, and a name built from the activity ids, and is then created.
        /// </summary>
        internal void CreateJourneyCustomChannelActivityDocumentRequest<T>(string inPluginName, string inParameterName) where T : CrmProxy
        {
            try
            {
                PluginManager.Information("CreateJourneyCustomChannelActivityDocumentRequest");
                var targetProxy = PluginManager.GetProxyFromInputParameters<T>(inParameterName);

                if (targetProxy != null)
                {
                    var journeyActivity = targetProxy as CustomerJourneyChannelActivityProxy;

                    PluginManager.Information("Check ConfigurationEntityReference");
                    // Building the reference throws when msdyncrm_entityid is missing or not a
                    // Guid. That exception is wrapped by the outer catch as
                    // InvalidPluginExecutionException.
                    if (journeyActivity.ConfigurationEntityReference != null)
                    {

                        PluginManager.Information("Check ConfigurationEntity Template");
                        // First access retrieves every column of the configuration record; later
                        // accesses reuse the cached entity.
                        var configurationEntity = journeyActivity.ConfigurationEntity;

                        if (configurationEntity != null)
                        {
                            try
                            {
                                PluginManager.Information("Create new automergeworkingitem and await it becoming inactive");
                                //create new AMWI
                                var requestAMWI = new Entity("alvoria_automergeworkingitems");

                                // There are four cases. A sort field is resolved against the
                                // contact and dropped when the result is null. A document location
                                // becomes its absolute SharePoint URL. Attach-as-note moves to
                                // alvoria_entitytoattachid as text. Everything else is copied
                                // unchanged.
                                foreach (var attribute in configurationEntity.Attributes.Where(atr => !_cloneAttributeFilter.Contains(atr.Key)))
                                {
                                    if (_transformAttributeFilter.Contains(attribute.Key))
                                    {
                                        // attribute.Value holds a contact field name. A null
                                        // Contact makes TransformAttribute throw inside its own
                                        // try, so value comes back null and the key is left out.
                                        var value = TransformAttribute(attribute.Value.ToString(), journeyActivity.Contact);
                                        PluginManager.Information($"Transforming {attribute.Key} <{attribute.Value}> to {value}");
                                        if (value != null)
                                            requestAMWI.Attributes.Add(new KeyValuePair<string, object>(attribute.Key, value));
                                    }
                                    else if (attribute.Key.Equals("alvoria_crmdocumentlocation_attachtoentity"))
                                    {
                                        PluginManager.Information($"Transforming {attribute.Key} <{attribute.Value}> to sharepointurl");

                                        /* get url conv value into the sharepoint url case if needed */    
                                        var refer = attribute.Value as EntityReference;

                                        // The platform resolves the referenced document location
                                        // record to its URL. Only AbsoluteUrl is kept, stored
                                        // under alvoria_sharepointurl instead of the original key.
                                        var relurl = new RetrieveAbsoluteAndSiteCollectionUrlRequest() { Target = new EntityReference(refer.LogicalName, refer.Id) };
                                        var resurl = (RetrieveAbsoluteAndSiteCollectionUrlResponse)PluginManager.Service.Execute(relurl);
                                        requestAMWI.Attributes.Add(new KeyValuePair<string, object>("alvoria_sharepointurl", resurl.AbsoluteUrl));
                                    }
                                    else if (attribute.Key.Equals("alvoria_attachasnote"))
                                    {
                                        // Stored as the value's text, for a boolean "True" or
                                        // "False". The check below compares that text with "true"
                                        // ignoring case.
                                        requestAMWI.Attributes.Add(new KeyValuePair<string, object>("alvoria_entitytoattachid", attribute.Value.ToString()));
                                    }
                                    else
                                    {
                                        PluginManager.Information($"Transfering {attribute.Key}, <{attribute.Value?.GetType()}>");

                                        requestAMWI.Attributes.Add(attribute);
                                    }
                                }

                                // Filled with 2 and the contact id. The result becomes
                                // alvoria_primaryrecordurl and, when attach-as-note was true,
                                // alvoria_entitytoattachid as well.
                                var primaryurl = "http://localhost?&etc={0}&id={1}&suffix";

                                primaryurl = string.Format(primaryurl, 2, journeyActivity.Contact.Id);

                                // A configuration without its own batch size gets 1.
                                if (!requestAMWI.Contains("alvoria_batchsize"))
                                {
                                    requestAMWI.Attributes.Add("alvoria_batchsize", 1);
                                    PluginManager.Information("Add batchsize to AMWI with value 1");
                                }

                                if (requestAMWI.Contains("alvoria_entitytoattachid"))
                                {
                                    // Text equal to "true" in any case is replaced by the primary
                                    // record URL; any other text becomes an empty string.
                                    if (requestAMWI.Attributes["alvoria_entitytoattachid"].ToString().ToLower().Equals("true"))
                                        requestAMWI.UpsertAttribute("alvoria_entitytoattachid", primaryurl);
                                    else
                                        requestAMWI.UpsertAttribute("alvoria_entitytoattachid", "");

                                }
                                requestAMWI.UpsertAttribute("alvoria_primaryrecordurl", primaryurl);

                                PluginManager.Information("upsert alvoria_primaryrecordurl: " + journeyActivity.Contact.Id.ToString());

                                // The msdyncrm_activityid text is parsed as a Guid and written in
                                // N format (32 hex digits, no hyphens), then an underscore and the
                                // activity record's own id follow. A missing or malformed activity
                                // id makes new Guid throw.
                                requestAMWI.UpsertAttribute("alvoria_name", "Addons{MK}" + new Guid(journeyActivity.CrmObject.GetAttributeValue<string>("msdyncrm_activityid")).ToString("N") + "_" + journeyActivity.CrmObject.Id.ToString());

                                PluginManager.Information("alvoria_name: " + requestAMWI["alvoria_name"]?.ToString());

                                var guidAMWI = PluginManager.Service.Create(requestAMWI);

                                PluginManager.Information("Created new automergeworkingitem with ID " + guidAMWI.ToString());
                            }
                            catch (Exception ex)
                            {
                                PluginManager.Error("Failed to create AMWI", ex);
                                // The new exception carries only the message, not the original as
                                // inner exception.
                                throw new InvalidPluginExecutionException(ex.Message);
                            }
                        }
                    }
                }
            }
            catch (System.ServiceModel.FaultException fex)
            {
                // A FaultException from the service is rethrown as a new FaultException holding
                // only its message; any other exception is wrapped below.
                throw new System.ServiceModel.FaultException(fex.Message);
            }
            catch (Exception ex)
            {
                throw new InvalidPluginExecutionException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Static, so one lock is shared by every WorkerPlugin instance in the process, and
        /// collector processing runs one call at a time there.
        /// </summary>
        private static object padlock = new object();

        /// <summary>
        /// Processes the collector from the named input parameter without finalizing. Pages are
        /// therefore handled only once at least Threshold active items exist, and a short last page
        /// stays active.
        /// </summary>
        internal void UpdateMultiPartCollector<T>(string inPluginName, string inParameterName) where T : CrmProxy
        {
            try
            {

                var targetProxy = PluginManager.GetProxyFromInputParameters<T>(inParameterName);


                if (targetProxy != null)
                {
                    PluginManager.Information("Invoke ProcessMultiPartCollector on Update mpc");

                    var mpc = targetProxy as MultipartCollectorProxy;

                    ProcessMultiPartCollector(mpc, false);
                }
            }

            catch (Exception ex)
            {
                throw new InvalidPluginExecutionException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Runs under padlock. Queries the collector's active items and, when finalizing or when
        /// their count reaches Threshold, walks them in pages of Threshold items. Example with
        /// Threshold 3, 7 items and no finalizing: the first two pages of 3 are processed, and the
        /// page of 1 hits the break and stays active.
        /// </summary>
        private void ProcessMultiPartCollector(MultipartCollectorProxy mpc, bool isFinalizer)
        {
            lock (padlock)
            {
                PluginManager.Information("Execute multipart " + mpc.CrmObject.Id.ToString());
                PluginManager.Information("isFinalizer " + isFinalizer.ToString());

                var queryMp = new QueryExpression("alvoria_mkmultipartitem");
                // statecode 0 selects active items only, so items deactivated by an earlier run
                // are not counted or processed again.
                queryMp.Criteria.AddCondition("statecode", ConditionOperator.Equal, 0);
                queryMp.Criteria.AddCondition("alvoria_mkmultipartcollector", ConditionOperator.Equal, mpc.CrmObject.Id);
                // alvoria_journeyitem is the only column read later, to reach each item's
                // activity.
                queryMp.ColumnSet = new ColumnSet("alvoria_mkmultipartcollector", "alvoria_journeyitem");

                var collectList = PluginManager.Service.RetrieveMultiple(queryMp);

                PluginManager.Information("Collector at " + collectList.Entities.Count.ToString() + " of " + mpc.Threshold.ToString());

                /* check limit on mpc */
                if (isFinalizer || collectList.Entities.Count >= mpc.Threshold)
                {
                    var batch = 0;
                    var isbatch = true;

                    while (isbatch)
                    {
                        // Page batch covers result positions batch*Threshold through
                        // batch*Threshold+Threshold-1, in the order the query returned them.
                        var splitList = collectList.Entities.Skip(batch * mpc.Threshold).Take(mpc.Threshold).ToList();

                        PluginManager.Information("Checking batch of size " + splitList.Count.ToString() + "@ page " + batch.ToString());

                        // Decided before the page is processed. A short or empty page is always
                        // the last one: it is skipped normally, and processed and then followed by
                        // loop exit when finalizing. With no Threshold every page is empty.
                        isbatch = splitList.Count > 0 && splitList.Count >= mpc.Threshold;
                        batch++;

                        if (!isbatch && !isFinalizer)
                        {
                            PluginManager.Information("Skip processing, batch size too small");
                            break;
                        }

                        PluginManager.Information("Generating multipart document for " + string.Join(",", splitList.Select(x => x.Id.ToString() + "/" + x.LogicalName).ToArray()));

                        // One task per processed page records how many items it held and their
                        // ids; the time in its subject is the server's local time.
                        var entityMpfc = new Entity("task");
                        entityMpfc["subject"] = "Created Multipart document for " + splitList.Count.ToString() +
                            " items out of " + collectList.Entities.Count.ToString() +
                            " at " + DateTime.Now.ToLongTimeString();

                        entityMpfc["description"] = string.Join(",", splitList.Select(x => x.Id.ToString() + " / " + x.LogicalName).ToArray());

                        PluginManager.Service.Create(entityMpfc);

                        foreach (var mpi in splitList)
                        {
                            // Deactivate the entity.
                            SetStateRequest setStateRequest = new SetStateRequest();
                            setStateRequest.EntityMoniker = mpi.ToEntityReference();
                            // Moves the item to statecode 1, out of the statecode 0 set the query
                            // selects, so it is not collected again.
                            setStateRequest.State = new OptionSetValue(1);
                            setStateRequest.Status = new OptionSetValue(2);
                            PluginManager.Service.Execute(setStateRequest);

                            PluginManager.Information("Disabled " + mpi.LogicalName + "/" + mpi.Id.ToString());

                            // A missing lookup makes target null, and the retrieve below then
                            // throws.
                            var target = mpi.GetAttributeValue<EntityReference>("alvoria_journeyitem");
                            // Exactly the six columns that CreateInteraction reads are retrieved.
                            var ntarget = PluginManager.Service.Retrieve(target.LogicalName, target.Id, new ColumnSet(
                                "msdyncrm_activityid",
                                "msdyncrm_customerjourney",
                                "msdyncrm_customerjourneyiteration",
                                "msdyncrm_contact",
                                "msdyncrm_entityid",
                                "msdyncrm_entitytype"));

                            var journeyActivity = new CustomerJourneyChannelActivityProxy(PluginManager, ntarget);

                            var interactionRequest =
                            journeyActivity?.CreateInteraction(
                                CustomerJourneyChannelActivityProxy.eActivityResponseType.delivered,
                                "");

                            if (interactionRequest != null)
                                PluginManager.Service.Execute(interactionRequest);
                        }
                    }
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Workflow counterpart of WorkerPlugin: the constructor stores the handler and runs it at
    /// once, without exception wrapping or trace saving.
    /// </summary>
    public class WorkerCodeActivity : ExecuteWorkflowHandler<CustomChannelManager>
    {
        public override string ProductName { get { return "DocumentsCorePack"; } }
        public override bool IsConfiguration { get { return false; } }

        public Action<WorkerCodeActivity> ExecuteWorkflowHandler { get; private set; }
        /// <summary>
        /// Does nothing when no handler was given.
        /// </summary>
        public override void ExecuteWorkflow()
        {
            if (this.ExecuteWorkflowHandler != null)
                this.ExecuteWorkflowHandler(this);
        }

        public WorkerCodeActivity(System.Activities.CodeActivityContext context, Action<WorkerCodeActivity> inExecuteWorkflow) : base(context)
        {
            this.ExecuteWorkflowHandler = inExecuteWorkflow;

            this.ExecuteWorkflow();
        }
    }

    /// <summary>
    /// Shape serialized by GetResponseJson. ReferenceId and Success are Required.Always, and
    /// Message is Required.AllowNull, so a null Message is still written.
    /// </summary>
    public class ProcessProxyRequestResponse
    {
        /// <summary>
        /// OK, or JSON error code (e.g. “ERR_PARAMETER_INVALID”)
        /// </summary>
        [JsonProperty(PropertyName = "message", Required = Required.AllowNull)]
        public string Message { get; set; }

        /// <summary>
        /// Unique id for the request; can be used when asking support to find all 
        /// details for a specific request.
        /// </summary>
        [JsonProperty(PropertyName = "reference_id", Required = Required.Always)]
        public string ReferenceId { get; set; }

        /// <summary>
        /// Whether the last processing step for the request was successful. Should 
        /// be true in code 200 responses.
        /// </summary>
        [JsonProperty(PropertyName = "success", Required = Required.Always)]
        public bool Success { get; set; }
    }
}
