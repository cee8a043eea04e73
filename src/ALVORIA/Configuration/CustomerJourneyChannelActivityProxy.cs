/*
 * Wraps a customer journey custom channel activity record and builds the request that reports an
 * interaction on it. The record's msdyncrm_entitytype and msdyncrm_entityid text fields name a
 * second, configuration record. That record is exposed first as a reference built on first use,
 * then as an entity retrieved on first use, and both are cached afterwards. CreateInteraction
 * copies the journey, iteration, contact and entity fields into an
 * msdyncrm_CustomChannelActivityCreateInteraction request, together with a response type and a
 * trigger keyword. The caller executes the request.
 */
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Query;
using System;
using System.Collections.Generic;

namespace ALVORIA.Configuration
{
    public class CustomerJourneyChannelActivityProxy : CrmProxy
    {
        protected override string SchemaName
        {
            get
            {
                return "msdyncrm_customerjourneycustomchannelactivity";
            }
        }

        public EntityReference Contact
        {
            get
            {
                return this.CrmObject.GetAttributeValue<EntityReference>("msdyncrm_contact");
            }
        }

        private EntityReference _configurationEntityReference = null;
        /// <summary>
        /// Built once from the two text fields. new Guid throws when msdyncrm_entityid is null or
        /// not a Guid text; nothing is cached then, so the next access tries again.
        /// </summary>
        public EntityReference ConfigurationEntityReference
        {
            get
            {
                if (this._configurationEntityReference == null)
                    this._configurationEntityReference = new EntityReference(CrmObject.GetAttributeValue<string>("msdyncrm_entitytype"),
                        new Guid(CrmObject.GetAttributeValue<string>("msdyncrm_entityid")));
                return this._configurationEntityReference;
            }
        }

        private Entity _configurationEntity = null;
        public Entity ConfigurationEntity
        {
            get
            {
                // Retrieves all columns through the shared organization service on first access
                // and then returns the same instance. The retrieve cannot start unless
                // ConfigurationEntityReference can be built.
                if (this._configurationEntity == null)
                    this._configurationEntity = this.PluginManagement.Service.Retrieve(ConfigurationEntityReference.LogicalName, ConfigurationEntityReference.Id, new ColumnSet(true));
                return this._configurationEntity;
            }
        }



        public CustomerJourneyChannelActivityProxy(PluginBase.PluginManagement inPM, Entity inSource) : base(inPM, inSource)
        {
        }

        /// <summary>
        /// Only builds the request; nothing is sent until the caller passes it to Execute. An
        /// attribute missing from CrmObject gives a null parameter, because GetAttributeValue
        /// returns the type's default.
        /// </summary>
        public OrganizationRequest CreateInteraction(eActivityResponseType responseType, string keyword = "")
        {
            var request = new OrganizationRequest("msdyncrm_CustomChannelActivityCreateInteraction");
            request.Parameters.Add(new KeyValuePair<string, object>("ActivityId", CrmObject.GetAttributeValue<string>("msdyncrm_activityid")));
            request.Parameters.Add(new KeyValuePair<string, object>("CustomerJourney", CrmObject.GetAttributeValue<EntityReference>("msdyncrm_customerjourney")));
            request.Parameters.Add(new KeyValuePair<string, object>("CustomerJourneyIteration", CrmObject.GetAttributeValue<EntityReference>("msdyncrm_customerjourneyiteration")));
            request.Parameters.Add(new KeyValuePair<string, object>("Contact", CrmObject.GetAttributeValue<EntityReference>("msdyncrm_contact")));
            request.Parameters.Add(new KeyValuePair<string, object>("EntityId", CrmObject.GetAttributeValue<string>("msdyncrm_entityid")));
            request.Parameters.Add(new KeyValuePair<string, object>("EntityType", CrmObject.GetAttributeValue<string>("msdyncrm_entitytype")));
            // The enum member name is sent as text, e.g. eActivityResponseType.delivered becomes
            // "delivered".
            request.Parameters.Add(new KeyValuePair<string, object>("ResponseType", responseType.ToString()));
            request.Parameters.Add(new KeyValuePair<string, object>("TriggerKeyword", keyword));


            return request;
        }

        /// <summary>
        /// CreateInteraction sends these names verbatim, so renaming a member changes the
        /// ResponseType text the service receives.
        /// </summary>
        public enum eActivityResponseType { sent, delivered, keyword }
    }
}
