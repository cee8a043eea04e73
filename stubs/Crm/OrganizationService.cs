// Stand-in for the CRM server: an in-memory organization service that keeps records by entity and
// id, and answers the queries and messages the plug-in assembly sends.
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text.RegularExpressions;

namespace Stubs.Crm
{
    public class OrganizationService : IOrganizationService
    {
        private readonly Dictionary<string, Dictionary<Guid, Entity>> tables = new Dictionary<string, Dictionary<Guid, Entity>>();

        /// <summary>
        /// The parameters of each msdyncrm_CustomChannelActivityCreateInteraction executed, in order.
        /// </summary>
        public List<ParameterCollection> Interactions { get; } = new List<ParameterCollection>();

        private Dictionary<Guid, Entity> Table(string entityName)
        {
            if (!tables.ContainsKey(entityName)) tables[entityName] = new Dictionary<Guid, Entity>();
            return tables[entityName];
        }

        private Entity Find(string entityName, Guid id)
        {
            if (Table(entityName).TryGetValue(id, out var stored)) return stored;
            throw new FaultException<OrganizationServiceFault>(new OrganizationServiceFault(), entityName + " With Id = " + id + " Does Not Exist");
        }

        private static Entity Project(Entity source, ColumnSet columns)
        {
            var copy = new Entity(source.LogicalName, source.Id);
            foreach (var attribute in source.Attributes.Where(a => columns.AllColumns || columns.Columns.Contains(a.Key)))
                copy[attribute.Key] = attribute.Value;
            return copy;
        }

        public Guid Create(Entity entity)
        {
            var stored = Project(entity, new ColumnSet(true));
            stored.Id = entity.Id == Guid.Empty ? Guid.NewGuid() : entity.Id;
            stored[entity.LogicalName + "id"] = stored.Id;
            Table(entity.LogicalName)[stored.Id] = stored;
            return stored.Id;
        }

        public Entity Retrieve(string entityName, Guid id, ColumnSet columnSet)
        {
            return Project(Find(entityName, id), columnSet);
        }

        public void Update(Entity entity)
        {
            var stored = Find(entity.LogicalName, entity.Id);
            foreach (var attribute in entity.Attributes) stored[attribute.Key] = attribute.Value;
        }

        public EntityCollection RetrieveMultiple(QueryBase query)
        {
            // Only QueryExpression is answered here; the real service also answers FetchExpression
            // and QueryByAttribute, which throw in this stub.
            var expression = query as QueryExpression ?? throw new NotSupportedException(query.GetType().Name);
            return new EntityCollection(Table(expression.EntityName).Values
                .Where(e => Matches(e, expression.Criteria))
                .Select(e => Project(e, expression.ColumnSet)).ToList());
        }

        private static bool Matches(Entity entity, FilterExpression filter)
        {
            var results = filter.Conditions.Select(c => Matches(entity, c)).Concat(filter.Filters.Select(f => Matches(entity, f))).ToList();
            if (results.Count == 0) return true;
            return filter.FilterOperator == LogicalOperator.And ? results.All(r => r) : results.Any(r => r);
        }

        /// <summary>
        /// As in SQL, a record without the attribute matches no condition. Lookups compare by id,
        /// option sets by value, and text ignores case.
        /// </summary>
        private static bool Matches(Entity entity, ConditionExpression condition)
        {
            if (!entity.Contains(condition.AttributeName) || entity[condition.AttributeName] == null) return false;
            var value = Plain(entity[condition.AttributeName]);
            var expected = Plain(condition.Values.FirstOrDefault());
            switch (condition.Operator)
            {
                case ConditionOperator.Equal: return Same(value, expected);
                case ConditionOperator.NotEqual: return !Same(value, expected);
                case ConditionOperator.Like: return Like(value, expected);
                case ConditionOperator.NotLike: return !Like(value, expected);
                // Only Equal, NotEqual, Like and NotLike are handled; every other operator throws
                // here, where the real service supports many more.
                default: throw new NotSupportedException(condition.Operator.ToString());
            }
        }

        private static object Plain(object value)
        {
            if (value is EntityReference reference) return reference.Id;
            if (value is OptionSetValue option) return option.Value;
            return value;
        }

        private static bool Same(object value, object expected)
        {
            return value is string text ? string.Equals(text, expected as string, StringComparison.OrdinalIgnoreCase) : Equals(value, expected);
        }

        private static bool Like(object value, object pattern)
        {
            var regex = "^" + Regex.Escape(pattern.ToString()).Replace("%", ".*").Replace("_", ".") + "$";
            return Regex.IsMatch(value.ToString(), regex, RegexOptions.IgnoreCase);
        }

        public OrganizationResponse Execute(OrganizationRequest request)
        {
            if (request is SetStateRequest setState)
            {
                var stored = Find(setState.EntityMoniker.LogicalName, setState.EntityMoniker.Id);
                stored["statecode"] = setState.State;
                stored["statuscode"] = setState.Status;
                return new SetStateResponse();
            }
            if (request is RetrieveAbsoluteAndSiteCollectionUrlRequest urlRequest)
            {
                var response = new RetrieveAbsoluteAndSiteCollectionUrlResponse();
                // Only AbsoluteUrl is set, built from stored records; the real response also
                // carries SiteCollectionUrl.
                response.Results["AbsoluteUrl"] = AbsoluteUrl(urlRequest.Target);
                return response;
            }
            if (request.RequestName == "msdyncrm_CustomChannelActivityCreateInteraction")
            {
                Interactions.Add(request.Parameters);
                return new OrganizationResponse();
            }
            // Any other message throws here instead of running as on the real server.
            throw new NotSupportedException(request.RequestName);
        }

        /// <summary>
        /// A document location's relative URL joined to its parent's URL, up to a site's absolute
        /// URL.
        /// </summary>
        private string AbsoluteUrl(EntityReference location)
        {
            var record = Find(location.LogicalName, location.Id);
            if (location.LogicalName == "sharepointsite") return record.GetAttributeValue<string>("absoluteurl");
            return AbsoluteUrl(record.GetAttributeValue<EntityReference>("parentsiteorlocation")).TrimEnd('/') + "/" + record.GetAttributeValue<string>("relativeurl");
        }

        public void Delete(string entityName, Guid id)
        {
            // Delete, Associate and Disassociate throw in this stub instead of changing records as
            // the real service does.
            throw new NotSupportedException();
        }

        public void Associate(string entityName, Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities)
        {
            throw new NotSupportedException();
        }

        public void Disassociate(string entityName, Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities)
        {
            throw new NotSupportedException();
        }
    }
}
