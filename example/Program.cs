/*
 * Runs the plug-ins and one workflow step against one in-memory organization service and prints
 * what they leave behind. Main stores a contact, a SharePoint site with a document location and a
 * document request configuration, then builds a journey activity that points at that configuration
 * and hands it as Target to the document request plug-in and then to the interaction plug-in. It
 * next stores a multipart collector with seven open items and updates it twice, and last invokes
 * the workflow step with its extensions. Every section shares the one service, so records and
 * recorded interactions pile up from one section to the next.
 */
using ALVORIA.AE.Storage.Workflows;
using ALVORIA.CustomChannelActivityPlugin;
using ALVORIA.MultipartCollectorPlugin;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using Microsoft.Xrm.Sdk.Workflow;
using Stubs.Crm;
using System;
using System.Activities;
using System.Collections.Generic;
using System.Linq;

namespace Example
{
    /// <summary>
    /// Does the platform's part on the stand-ins: puts records into the server, runs each plug-in
    /// as the platform does on its step, and the workflow step as the workflow runtime does.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The one service behind every section and helper below, so later output also lists
        /// records and interactions left by earlier sections.
        /// </summary>
        private static readonly OrganizationService service = new OrganizationService();

        public static void Main()
        {
            var contact = new Entity("contact") { ["fullname"] = "Ada Lovelace", ["numberofchildren"] = 3 };
            // Create stores a copy and returns the new id without setting it on the passed entity,
            // so the id is copied back for ToEntityReference to carry it.
            contact.Id = service.Create(contact);

            var site = service.Create(new Entity("sharepointsite") { ["absoluteurl"] = "http://localhost/sites/crm" });
            // Its parent is the site, so the service resolves its absolute URL as the site URL
            // plus "/contact".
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

            // The activity's msdyncrm_entitytype and msdyncrm_entityid name this configuration
            // record.
            var activity = JourneyActivity(contact, configuration);

            Console.WriteLine("== Document request: CustomerJourneyCustomChannelActivity on Create");
            var platform = RunPlugin(new CustomerJourneyCustomChannelActivity(), activity);
            // All lists every stored working item with all its columns, including the id attribute
            // the service adds on Create.
            foreach (var item in All("alvoria_automergeworkingitems"))
            {
                Console.WriteLine("Created alvoria_automergeworkingitems " + item.Id);
                foreach (var attribute in item.Attributes) Console.WriteLine("  " + attribute.Key + " = " + Show(attribute.Value));
            }
            Console.WriteLine("Trace:");
            platform.Tracing.Lines.ForEach(Console.WriteLine);

            Console.WriteLine();
            Console.WriteLine("== Keyword interaction: CustomerJourneyCustomChannelActivityInteraction");
            // The same activity as above is the Target again.
            RunPlugin(new CustomerJourneyCustomChannelActivityInteraction(), activity);
            // Starting at 0 counts every interaction recorded so far.
            ShowInteractions(0);

            Console.WriteLine();
            Console.WriteLine("== Multipart collector: MultipartCollectorUpdate on Update, alvoria_threshold 3");
            var collector = service.Create(new Entity("alvoria_mkmultipartcollector") { ["alvoria_name"] = "Letters", ["alvoria_threshold"] = 3 });
            // Each of the seven items is open (statecode 0), belongs to the collector and has its
            // own stored journey activity.
            for (int i = 0; i < 7; i++)
                service.Create(new Entity("alvoria_mkmultipartitem")
                {
                    ["statecode"] = new OptionSetValue(0),
                    ["alvoria_mkmultipartcollector"] = new EntityReference("alvoria_mkmultipartcollector", collector),
                    ["alvoria_journeyitem"] = JourneyActivity(contact, configuration).ToEntityReference()
                });
            for (int update = 1; update <= 2; update++)
            {
                // The count before the update lets ShowInteractions print only the interactions
                // this update added.
                var interactionsBefore = service.Interactions.Count;
                // The Target carries only the id and a changed alvoria_name, as an Update target
                // holds only the changed attributes.
                RunPlugin(new MultipartCollectorUpdate(), new Entity("alvoria_mkmultipartcollector", collector) { ["alvoria_name"] = "Letters " + update });
                Console.WriteLine("Update " + update + ":");
                // Tasks stay in the service, so the second update also lists those the first one
                // left.
                foreach (var task in All("task")) Console.WriteLine("  task: " + task["subject"] + " [" + task["description"] + "]");
                foreach (var group in All("alvoria_mkmultipartitem").GroupBy(item => State(item)))
                    Console.WriteLine("  " + group.Count() + " items at " + group.Key);
                ShowInteractions(interactionsBefore);
            }

            Console.WriteLine();
            Console.WriteLine("== Workflow step: RevertExtractionWorkflow");
            var tracing = new TracingService();
            var invoker = new WorkflowInvoker(new RevertExtractionWorkflow());
            // Each registration is a factory; the tracing one returns the same instance so its
            // lines can be printed after the run.
            invoker.Extensions.Add<IWorkflowContext>(() => new Stubs.Crm.ExecutionContext());
            invoker.Extensions.Add<ITracingService>(() => tracing);
            invoker.Extensions.Add<IOrganizationServiceFactory>(() => new OrganizationServiceFactory(service));
            // The BusinessEntity argument names an email by a new id; no email record is stored in
            // the service.
            invoker.Invoke(new Dictionary<string, object> { ["BusinessEntity"] = new EntityReference("email", Guid.NewGuid()) });
            tracing.Lines.ForEach(Console.WriteLine);
        }

        /// <summary>
        /// Stores a journey activity for the contact with fresh random ids for the activity id
        /// text, journey and iteration, none of them stored records, and returns the local entity
        /// with the stored id set.
        /// </summary>
        private static Entity JourneyActivity(Entity contact, Guid configuration)
        {
            var activity = new Entity("msdyncrm_customerjourneycustomchannelactivity")
            {
                ["msdyncrm_activityid"] = Guid.NewGuid().ToString(),
                ["msdyncrm_customerjourney"] = new EntityReference("msdyncrm_customerjourney", Guid.NewGuid()),
                ["msdyncrm_customerjourneyiteration"] = new EntityReference("msdyncrm_customerjourneyiteration", Guid.NewGuid()),
                ["msdyncrm_contact"] = contact.ToEntityReference(),
                ["msdyncrm_entitytype"] = "alvoria_mkdocumentrequest",
                ["msdyncrm_entityid"] = configuration.ToString()
            };
            activity.Id = service.Create(activity);
            return activity;
        }

        /// <summary>
        /// A new provider per run gives each plug-in its own context and trace while sharing the
        /// service; only the Target input parameter is set.
        /// </summary>
        private static ServiceProvider RunPlugin(IPlugin plugin, Entity target)
        {
            var platform = new ServiceProvider(service);
            platform.Context.InputParameters["Target"] = target;
            plugin.Execute(platform);
            return platform;
        }

        private static IEnumerable<Entity> All(string entityName)
        {
            return service.RetrieveMultiple(new QueryExpression(entityName) { ColumnSet = new ColumnSet(true) }).Entities;
        }

        /// <summary>
        /// from is the number of interactions to skip, so only later ones are counted and printed.
        /// </summary>
        private static void ShowInteractions(int from)
        {
            Console.WriteLine("  " + (service.Interactions.Count - from) + " interaction(s) kept by the server");
            foreach (var interaction in service.Interactions.Skip(from))
                Console.WriteLine("  msdyncrm_CustomChannelActivityCreateInteraction " + string.Join(", ", interaction.Select(p => p.Key + "=" + Show(p.Value))));
        }

        private static string State(Entity item)
        {
            // The items are created without statuscode, so it shows only once something sets it,
            // such as a SetStateRequest, which in this service stores both codes.
            return "statecode " + item.GetAttributeValue<OptionSetValue>("statecode").Value +
                (item.Contains("statuscode") ? " / statuscode " + item.GetAttributeValue<OptionSetValue>("statuscode").Value : "");
        }

        private static string Show(object value)
        {
            // A reference prints as logical name and id, for example "contact/" followed by the
            // guid; null gives null, which concatenation prints as nothing.
            return value is EntityReference reference ? reference.LogicalName + "/" + reference.Id : value?.ToString();
        }
    }
}
