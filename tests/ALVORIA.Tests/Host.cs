using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using Stubs.Crm;
using System.Collections.Generic;

namespace ALVORIA.Tests
{
    /// <summary>
    /// Does the platform's part for a test: hands a plug-in its Target on the stand-ins.
    /// </summary>
    internal static class Host
    {
        public static ServiceProvider Run(IPlugin plugin, OrganizationService service, Entity target)
        {
            var platform = new ServiceProvider(service);
            platform.Context.InputParameters["Target"] = target;
            plugin.Execute(platform);
            return platform;
        }

        public static List<Entity> All(this OrganizationService service, string entityName)
        {
            return new List<Entity>(service.RetrieveMultiple(new QueryExpression(entityName) { ColumnSet = new ColumnSet(true) }).Entities);
        }
    }
}
