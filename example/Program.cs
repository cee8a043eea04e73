using ALVORIA.CustomChannelActivityPlugin;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using Stubs.Crm;
using System;

namespace Example
{
    /// <summary>
    /// Does the platform's part on the stand-ins: puts records into the server and runs the
    /// plug-in as the platform does on Create of a journey activity.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var service = new OrganizationService();

            var contact = new Entity("contact") { ["fullname"] = "Ada Lovelace", ["numberofchildren"] = 3 };
            contact.Id = service.Create(contact);

            var site = service.Create(new Entity("sharepointsite") { ["absoluteurl"] = "http://localhost/sites/crm" });
            var location = service.Create(new Entity("sharepointdocumentlocation")
            {
                ["relativeurl"] = "contact",
                ["parentsiteorlocation"] = new EntityReference("sharepointsite", site)
            });

            var configuration = service.Create(new Entity("alvoria_mkdocumentrequest")
            {
                ["alvoria_name"] = "Welcome letter",
                ["alvoria_sortbyfield"] = "numberofchildren",
                ["alvoria_crmdocumentlocation_attachtoentity"] = new EntityReference("sharepointdocumentlocation", location),
                ["alvoria_attachasnote"] = true
            });

            var activity = new Entity("msdyncrm_customerjourneycustomchannelactivity")
            {
                ["msdyncrm_activityid"] = Guid.NewGuid().ToString(),
                ["msdyncrm_contact"] = contact.ToEntityReference(),
                ["msdyncrm_entitytype"] = "alvoria_mkdocumentrequest",
                ["msdyncrm_entityid"] = configuration.ToString()
            };
            activity.Id = service.Create(activity);

            var platform = new ServiceProvider(service);
            platform.Context.InputParameters["Target"] = activity;
            new CustomerJourneyCustomChannelActivity().Execute(platform);

            foreach (var item in service.RetrieveMultiple(new QueryExpression("alvoria_automergeworkingitems") { ColumnSet = new ColumnSet(true) }).Entities)
            {
                Console.WriteLine("Created alvoria_automergeworkingitems " + item.Id);
                foreach (var attribute in item.Attributes) Console.WriteLine("  " + attribute.Key + " = " + Show(attribute.Value));
            }
            Console.WriteLine("Trace:");
            platform.Tracing.Lines.ForEach(Console.WriteLine);
        }

        private static string Show(object value)
        {
            return value is EntityReference reference ? reference.LogicalName + "/" + reference.Id : value?.ToString();
        }
    }
}
