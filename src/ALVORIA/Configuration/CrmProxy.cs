/*
 * Wraps one CRM entity record in a typed proxy whose subclass names, through SchemaName, the only
 * logical name it accepts; the constructor rejects a record of any other type. The wrapped record
 * is held in CrmObject and the manager in PluginManagement, and every read, reload, upsert and
 * trace method works through these two. Reads first use attributes already in the record and go to
 * the server only for missing ones. CrmProxyFactory builds a subclass by reflection, so each
 * subclass needs a public constructor taking exactly a PluginManagement and an Entity.
 */
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using ALVORIA.CustomChannelManagement;
using System;
using System.Activities;
using System.Linq;
using System.Text;

namespace ALVORIA.Configuration
{
    public abstract class CrmProxy
    {
        /// <summary>
        /// The constructor compares this with the lower-cased LogicalName, so a value containing
        /// upper-case letters matches no record.
        /// </summary>
        protected abstract string SchemaName { get; }

        /// <summary>
        /// Set by the constructor through an 'as' cast, so it is null when the manager passed in is
        /// not a CustomChannelManager.
        /// </summary>
        public CustomChannelManager PluginManagement { get; set; }
        public ChannelEntityPlugins.PluginBase.PluginEntity CrmObject { get; set; }



        public virtual T ReadOnDemand<T>(string inAttributeName, bool enforceRetrieveMultiple = false)
        {
            // An attribute already in the entity is returned without a server call; anything else
            // is fetched, and default(T) is returned when the attribute is absent. A failed fetch
            // is logged and thrown on.
            if (CrmObject.Contains(inAttributeName)) return CrmObject.GetAttributeValue<T>(inAttributeName);
            else
            {
                try
                {
                    Entity retrieved = null;
                    // By default the record is read with a single Retrieve by id. With
                    // enforceRetrieveMultiple it is found by a query on the '<logicalname>id'
                    // attribute, so for 'account' the condition is on 'accountid', and no matching
                    // row gives null rather than an exception.
                    if (!enforceRetrieveMultiple)
                        retrieved = PluginManagement.Service.Retrieve(CrmObject.LogicalName, CrmObject.Id, new ColumnSet(inAttributeName));
                    else
                    {
                        QueryExpression qbf = new QueryExpression(CrmObject.LogicalName);
                        qbf.Criteria.AddCondition(CrmObject.LogicalName + "id", ConditionOperator.Equal, CrmObject.Id);
                        qbf.ColumnSet = new ColumnSet(inAttributeName);
                        retrieved = PluginManagement.Service.RetrieveMultiple(qbf).Entities.FirstOrDefault();
                    }
                    // The fetched value is not written into CrmObject, so each later call for the
                    // same attribute queries the server again.
                    if (retrieved != null && retrieved.Contains(inAttributeName)) return retrieved.GetAttributeValue<T>(inAttributeName);
                }
                catch (Exception ex)
                {
                    PluginManagement.Error("ReadOnDemand " + inAttributeName, ex);
                    throw;
                }
                return default(T);
            }
        }

        /// <summary>
        /// Both arguments are checked before use. The record is then wrapped in a PluginEntity
        /// bound to the manager, and its logical name is matched against SchemaName last, so a
        /// proxy that finishes construction wraps the expected entity type.
        /// </summary>
        public CrmProxy(PluginBase.PluginManagement inPM, Entity inSource)
        {
            if (inSource == null) throw new InvalidPluginExecutionException("ctor::CrmProxy required parameter inSource<Entity> is null");
            if (inPM == null) throw new InvalidPluginExecutionException("ctor::CrmProxy required parameter PluginManagement is null");
            PluginManagement = inPM as CustomChannelManager;
            CrmObject = new ChannelEntityPlugins.PluginBase.PluginEntity(inSource, PluginManagement);
            CrmObject.PluginManagement = PluginManagement;
            if (CrmObject.LogicalName?.ToLower() != SchemaName) throw new Exception("Type " + CrmObject.LogicalName + " is not of type " + SchemaName);
        }
        /// <summary>
        /// Changes only the in-memory record, replacing an existing attribute or adding a new one;
        /// nothing is sent to the server, and a null CrmObject makes the call do nothing.
        /// </summary>
        public void UpsertAttribute(string inFieldName, object inFieldValue)
        {
            if (CrmObject != null)
            {
                if (CrmObject.Contains(inFieldName)) CrmObject[inFieldName] = inFieldValue;
                else CrmObject.Attributes.Add(inFieldName, inFieldValue);
            }
        }
        public virtual void OnRetrieveEntity()
        {

        }

        public virtual void OnRetrieveMultipleEntity()
        {

        }
        /// <summary>
        /// Always queries the server, even when CrmObject already holds the attribute. The entity
        /// name and the '&lt;SchemaName&gt;id' key come from SchemaName rather than the record's
        /// own logical name. Returns the raw attribute object, or null when no row matches or the
        /// row lacks the attribute, and does not write the value back.
        /// </summary>
        public object ReloadAttribute(string inAttributeName)
        {
            QueryExpression qbf = new QueryExpression(SchemaName);
            qbf.Criteria.AddCondition(SchemaName + "id", ConditionOperator.Equal, CrmObject.Id);
            qbf.ColumnSet = new ColumnSet(inAttributeName);
            var retrieved = PluginManagement.Service.RetrieveMultiple(qbf).Entities.FirstOrDefault();

            var attrColl = retrieved?.Attributes;

            if (attrColl != null && attrColl.ContainsKey(inAttributeName))
                return attrColl[inAttributeName];
            else return null;
        }

        /// <summary>
        /// Puts the record's logical name and id, then one 'key:value' line per attribute, into a
        /// single Information entry. A null value prints as nothing after the colon.
        /// </summary>
        public void TraceObject()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("trace block " + CrmObject?.LogicalName + "/" + CrmObject?.Id);

            if (CrmObject != null)
            {
                foreach (var attr in CrmObject.Attributes)
                {

                    sb.AppendLine(attr.Key + ":" + attr.Value?.ToString());

                }
            }
            PluginManagement.Information("CrmProxyObject", sb.ToString());
        }


        /// <summary>
        /// Returns null for a null entity, when T has no public (PluginManagement, Entity)
        /// constructor, or when that constructor throws. In the last case the error is logged and
        /// not rethrown, so a subclass that rejects the entity's type yields null here and callers
        /// must check for it.
        /// </summary>
        public static T CrmProxyFactory<T>(PluginBase.PluginManagement inPM, Entity inEntity) where T : CrmProxy
        {
            if (inEntity == null)
            {
                inPM.Information("CrmProxyFactory", "no entity parsed!");
                return default(T);
            }
            else
            {
                inPM.Information("CrmProxyFactory", "Create proxy " + typeof(T).FullName + " for type " + inEntity?.GetType().FullName);
                // Get the constructor for the target proxy
                var ci = typeof(T).GetConstructor(new Type[] { typeof(PluginBase.PluginManagement), typeof(Entity) });
                if (ci != null)
                {
                    inPM.Information("CrmProxyFactory", "invoke ctor");
                    try
                    {
                        var retval = (T)ci.Invoke(new object[] { inPM, inEntity });
                        if (retval != null) inPM.Information("CrmProxyFactory", "Proxying " + retval.CrmObject?.Id + "/" + retval.CrmObject?.LogicalName);
                        return retval;
                    }
                    catch (Exception ex)
                    {
                        inPM.Error("CrmProxyFactory", "Failed to invoke ctor", ex);
                    }
                }
                else inPM.Information("CrmProxyFactory", "no matching ctor");
                return default(T);
            }

        }
    }
}
