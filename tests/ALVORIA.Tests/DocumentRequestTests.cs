/*
 * Checks what CustomerJourneyCustomChannelActivity writes to the working item it creates, on a
 * fresh in-memory service holding one contact. Activity stores a configuration record and a
 * journey activity pointing at it, RunOn runs the plug-in on that activity and requires exactly
 * one working item, and the tests compare its fields with values worked out from the
 * configuration, the contact and the SharePoint records.
 */
using ALVORIA.CustomChannelActivityPlugin;
using Microsoft.Xrm.Sdk;
using Stubs.Crm;
using System;
using System.Collections.Generic;
using Xunit;

namespace ALVORIA.Tests
{
    public class DocumentRequestTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with an empty service
        /// and a newly stored contact.
        /// </summary>
        private readonly OrganizationService service = new OrganizationService();
        private readonly Entity contact = new Entity("contact") { ["numberofchildren"] = 42, ["lastname"] = "Smith" };
        /// <summary>
        /// One fixed activity id lets the first test predict the working item's alvoria_name.
        /// </summary>
        private readonly Guid activityId = Guid.NewGuid();

        public DocumentRequestTests()
        {
            // Create does not set the id on the passed entity, so it is copied back for
            // ToEntityReference.
            contact.Id = service.Create(contact);
        }

        /// <summary>
        /// The configuration is stored first so its new id fills msdyncrm_entityid; withActivityId
        /// false leaves msdyncrm_activityid out to reach the failure path.
        /// </summary>
        private Entity Activity(Entity configuration, bool withActivityId = true)
        {
            var activity = new Entity("msdyncrm_customerjourneycustomchannelactivity")
            {
                ["msdyncrm_contact"] = contact.ToEntityReference(),
                ["msdyncrm_entitytype"] = configuration.LogicalName,
                ["msdyncrm_entityid"] = service.Create(configuration).ToString()
            };
            if (withActivityId) activity["msdyncrm_activityid"] = activityId.ToString();
            activity.Id = service.Create(activity);
            return activity;
        }

        private Entity RunOn(Entity configuration)
        {
            var activity = Activity(configuration);
            Host.Run(new CustomerJourneyCustomChannelActivity(), service, activity);
            // Assert.Single fails on zero working items as well as on more than one.
            return Assert.Single(service.All("alvoria_automergeworkingitems"));
        }

        [Fact]
        public void CreatesOneWorkingItemFromTheConfiguration()
        {
            var site = service.Create(new Entity("sharepointsite") { ["absoluteurl"] = "http://localhost/sites/crm/" });
            var folder = service.Create(new Entity("sharepointdocumentlocation") { ["relativeurl"] = "contact", ["parentsiteorlocation"] = new EntityReference("sharepointsite", site) });
            var location = service.Create(new Entity("sharepointdocumentlocation") { ["relativeurl"] = "letters", ["parentsiteorlocation"] = new EntityReference("sharepointdocumentlocation", folder) });
            var configuration = new Entity("alvoria_mkdocumentrequest")
            {
                ["alvoria_sortbyfield"] = "numberofchildren",
                ["alvoria_crmdocumentlocation_attachtoentity"] = new EntityReference("sharepointdocumentlocation", location),
                ["alvoria_attachasnote"] = true,
                ["alvoria_template"] = "Welcome",
                ["organizationid"] = Guid.NewGuid()
            };
            // Storing the configuration also gives it an alvoria_mkdocumentrequestid attribute,
            // which the working item must not carry over.
            var activity = Activity(configuration);

            Host.Run(new CustomerJourneyCustomChannelActivity(), service, activity);

            var item = Assert.Single(service.All("alvoria_automergeworkingitems"));
            // The same contact URL is expected in both the attach-to-entity and the primary record
            // fields.
            var primaryUrl = "http://localhost?&etc=2&id=" + contact.Id + "&suffix";
            // The contact's numberofchildren, 42, is expected left-padded with zeros to 20 digits.
            Assert.Equal("00000000000000000042", item["alvoria_sortbyfield"]);
            Assert.Equal("http://localhost/sites/crm/contact/letters", item["alvoria_sharepointurl"]);
            Assert.Equal(primaryUrl, item["alvoria_entitytoattachid"]);
            // The configuration sets no batch size, so 1 is expected; a given one is kept, as the
            // batch size test shows.
            Assert.Equal(1, item["alvoria_batchsize"]);
            Assert.Equal(primaryUrl, item["alvoria_primaryrecordurl"]);
            // "N" formats the activity id as 32 hex digits without hyphens, followed by "_" and
            // the activity record id.
            Assert.Equal("Addons{MK}" + activityId.ToString("N") + "_" + activity.Id, item["alvoria_name"]);
            Assert.Equal("Welcome", item["alvoria_template"]);
            // Configuration-only fields are expected to stay off the working item, while
            // alvoria_template is copied.
            Assert.False(item.Contains("alvoria_mkdocumentrequestid"));
            Assert.False(item.Contains("organizationid"));
            Assert.False(item.Contains("alvoria_crmdocumentlocation_attachtoentity"));
            Assert.False(item.Contains("alvoria_attachasnote"));
        }

        /// <summary>
        /// Each row gives a contact field, the value stored in it and the sort text expected: ticks
        /// for a date, the text itself, null when unset, a zero-padded option value, the plain
        /// money amount and a lookup's name.
        /// </summary>
        public static IEnumerable<object[]> SortFields()
        {
            var birthdate = new DateTime(1990, 5, 17, 8, 30, 0, DateTimeKind.Utc);
            yield return new object[] { "birthdate", birthdate, birthdate.Ticks.ToString() };
            yield return new object[] { "lastname", "Smith", "Smith" };
            yield return new object[] { "nickname", null, null };
            yield return new object[] { "gendercode", new OptionSetValue(2), "00000000000000000002" };
            yield return new object[] { "creditlimit", new Money(1500m), "1500" };
            yield return new object[] { "parentcustomerid", new EntityReference("account", Guid.NewGuid()) { Name = "Contoso" }, "Contoso" };
        }

        [Theory]
        [MemberData(nameof(SortFields))]
        public void SortFieldIsReadFromTheContact(string field, object value, string expected)
        {
            // A null value skips the update, so the contact lacks the field altogether.
            if (value != null) service.Update(new Entity("contact", contact.Id) { [field] = value });

            var item = RunOn(new Entity("alvoria_mkdocumentrequest") { ["alvoria_sortbyfield"] = field });

            Assert.Equal(expected, item.GetAttributeValue<string>("alvoria_sortbyfield"));
        }

        [Fact]
        public void AttachAsNoteFalseIsEmptyAndAGivenBatchSizeStays()
        {
            // attachasnote false is expected to leave alvoria_entitytoattachid as an empty string,
            // and batch size 25 to stay.
            var item = RunOn(new Entity("alvoria_mkdocumentrequest") { ["alvoria_attachasnote"] = false, ["alvoria_batchsize"] = 25 });

            Assert.Equal("", item["alvoria_entitytoattachid"]);
            Assert.Equal(25, item["alvoria_batchsize"]);
        }

        [Fact]
        public void AnActivityWithoutActivityIdFailsAndAnotherEntityDoesNothing()
        {
            // Without msdyncrm_activityid the plug-in is expected to throw
            // InvalidPluginExecutionException.
            var activity = Activity(new Entity("alvoria_mkdocumentrequest"), withActivityId: false);

            Assert.Throws<InvalidPluginExecutionException>(() => Host.Run(new CustomerJourneyCustomChannelActivity(), service, activity));
            // A contact as Target is another entity type, expected to pass without error or
            // record.
            Host.Run(new CustomerJourneyCustomChannelActivity(), service, contact);

            // Neither run may leave a working item behind.
            Assert.Empty(service.All("alvoria_automergeworkingitems"));
        }
    }
}
