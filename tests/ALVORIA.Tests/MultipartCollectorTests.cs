/*
 * Exercises the collector update plugin against an in-memory organization service. Each test
 * stores a collector with a threshold of 3 and adds active items that each point to their own
 * journey activity. It then runs the plugin with an update Target and inspects the tasks, item
 * states and recorded interactions left in the service. The items must exist before Update runs,
 * because the results depend on what the service holds at that point.
 */
using ALVORIA.MultipartCollectorPlugin;
using Microsoft.Xrm.Sdk;
using Stubs.Crm;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace ALVORIA.Tests
{
    public class MultipartCollectorTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with an empty service
        /// and its own collector.
        /// </summary>
        private readonly OrganizationService service = new OrganizationService();
        private readonly Guid collector;

        public MultipartCollectorTests()
        {
            collector = service.Create(new Entity("alvoria_mkmultipartcollector") { ["alvoria_threshold"] = 3 });
        }

        private void AddItems(int count)
        {
            for (int i = 0; i < count; i++)
            {
                // Each activity gets its own id, which is what lets the distinct count of
                // interactions show one delivery per item.
                var activity = service.Create(new Entity("msdyncrm_customerjourneycustomchannelactivity") { ["msdyncrm_activityid"] = "activity-" + i });
                service.Create(new Entity("alvoria_mkmultipartitem")
                {
                    ["statecode"] = new OptionSetValue(0),
                    ["alvoria_mkmultipartcollector"] = new EntityReference("alvoria_mkmultipartcollector", collector),
                    ["alvoria_journeyitem"] = new EntityReference("msdyncrm_customerjourneycustomchannelactivity", activity)
                });
            }
        }

        // The Target of an update holds only what changed, so the threshold is read from the server.
        private void Update()
        {
            Host.Run(new MultipartCollectorUpdate(), service, new Entity("alvoria_mkmultipartcollector", collector) { ["alvoria_name"] = "changed" });
        }

        [Fact]
        public void ProcessesFullPagesOfThreshold()
        {
            // With threshold 3, seven items make two full pages of three, so 6 items are marked
            // done and the seventh is left over.
            AddItems(7);

            Update();

            var tasks = service.All("task");
            Assert.Equal(2, tasks.Count);
            Assert.All(tasks, task => Assert.StartsWith("Created Multipart document for 3 items out of 7 at ", (string)task["subject"]));
            var items = service.All("alvoria_mkmultipartitem");
            var done = items.Where(item => item.GetAttributeValue<OptionSetValue>("statecode").Value == 1).ToList();
            Assert.Equal(6, done.Count);
            Assert.All(done, item => Assert.Equal(2, item.GetAttributeValue<OptionSetValue>("statuscode").Value));
            // Every completed item's id must appear in the description of one of the tasks,
            // searched across both tasks joined together.
            Assert.All(done, item => Assert.Contains(item.Id.ToString(), string.Join(",", tasks.Select(task => task["description"]))));
            Assert.Equal(6, service.Interactions.Count);
            Assert.All(service.Interactions, interaction => Assert.Equal("delivered", interaction["ResponseType"]));
            Assert.Equal(6, service.Interactions.Select(interaction => interaction["ActivityId"]).Distinct().Count());
        }

        [Fact]
        public void FewerItemsThanThresholdDoNothing()
        {
            AddItems(2);

            Update();

            Assert.Empty(service.All("task"));
            Assert.Empty(service.Interactions);
            Assert.All(service.All("alvoria_mkmultipartitem"), item => Assert.Equal(0, item.GetAttributeValue<OptionSetValue>("statecode").Value));
        }

        [Fact]
        public void ACollectorWithoutThresholdFinishesAndDoesNothing()
        {
            service.Update(new Entity("alvoria_mkmultipartcollector", collector) { ["alvoria_threshold"] = null });
            AddItems(2);

            // This runs on a worker with a 30-second limit, so a plugin that never ends when there
            // is no threshold fails the test instead of hanging the run.
            Assert.True(Task.Run(() => Update()).Wait(TimeSpan.FromSeconds(30)), "the update never finished");

            Assert.Empty(service.All("task"));
            Assert.Empty(service.Interactions);
        }
    }
}
