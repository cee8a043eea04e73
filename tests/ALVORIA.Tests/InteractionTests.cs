/*
 * Runs the interaction plug-in on an activity held only in memory and checks that the service
 * recorded exactly one msdyncrm_CustomChannelActivityCreateInteraction. Its parameters are
 * expected to repeat the activity's id, journey, iteration, contact, entity id and entity type,
 * with a fixed response type and trigger keyword.
 */
using ALVORIA.CustomChannelActivityPlugin;
using Microsoft.Xrm.Sdk;
using Stubs.Crm;
using System;
using Xunit;

namespace ALVORIA.Tests
{
    public class InteractionTests
    {
        [Fact]
        public void SendsAKeywordInteractionForTheActivity()
        {
            var service = new OrganizationService();
            var journey = new EntityReference("msdyncrm_customerjourney", Guid.NewGuid());
            var iteration = new EntityReference("msdyncrm_customerjourneyiteration", Guid.NewGuid());
            var contact = new EntityReference("contact", Guid.NewGuid());
            // The activity is never stored; it reaches the plug-in only as the Target input.
            var activity = new Entity("msdyncrm_customerjourneycustomchannelactivity", Guid.NewGuid())
            {
                ["msdyncrm_activityid"] = "activity-1",
                ["msdyncrm_customerjourney"] = journey,
                ["msdyncrm_customerjourneyiteration"] = iteration,
                ["msdyncrm_contact"] = contact,
                ["msdyncrm_entityid"] = "entity-1",
                ["msdyncrm_entitytype"] = "alvoria_mkdocumentrequest"
            };

            Host.Run(new CustomerJourneyCustomChannelActivityInteraction(), service, activity);

            // Assert.Single fails unless exactly one interaction was recorded.
            var interaction = Assert.Single(service.Interactions);
            // Each parameter must equal the matching msdyncrm_ attribute of the activity.
            Assert.Equal("activity-1", interaction["ActivityId"]);
            Assert.Equal(journey, interaction["CustomerJourney"]);
            Assert.Equal(iteration, interaction["CustomerJourneyIteration"]);
            Assert.Equal(contact, interaction["Contact"]);
            Assert.Equal("entity-1", interaction["EntityId"]);
            Assert.Equal("alvoria_mkdocumentrequest", interaction["EntityType"]);
            // ResponseType and TriggerKeyword are not on the activity, so these two values come
            // from the plug-in.
            Assert.Equal("keyword", interaction["ResponseType"]);
            Assert.Equal("command1", interaction["TriggerKeyword"]);
        }
    }
}
