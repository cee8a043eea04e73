/*
 * Tests helpers from ALVORIA.Configuration: the response JSON built by WorkerPlugin, and the
 * UpsertAttribute, Eq and ToDebugString extensions.
 */
using ALVORIA.Configuration;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using Newtonsoft.Json;
using System;
using Xunit;

namespace ALVORIA.Tests
{
    public class HelperTests
    {
        /// <summary>
        /// A WorkerPlugin subclass only so the test can call GetResponseJson from inside it.
        /// </summary>
        private class ResponseProbe : WorkerPlugin
        {
            private ResponseProbe() : base(null, null) { }

            public static string Json(bool success, string referenceId, string message)
            {
                return GetResponseJson(success, referenceId, message);
            }
        }

        [Fact]
        public void ResponseJsonUsesTheDeclaredNamesAndRequiresAReferenceId()
        {
            // Keys are expected in the order message, reference_id, success, with the declared
            // lower-case names.
            Assert.Equal("{\"message\":\"OK\",\"reference_id\":\"r-1\",\"success\":true}", ResponseProbe.Json(true, "r-1", "OK"));
            // A null reference id is expected to make serialization throw.
            Assert.Throws<JsonSerializationException>(() => ResponseProbe.Json(false, null, "ERR_PARAMETER_INVALID"));
        }

        [Fact]
        public void ExtensionsUpsertCompareAndDescribeQueries()
        {
            var entity = new Entity("contact");
            entity.UpsertAttribute("lastname", "Smith");
            // The second upsert replaces the first value.
            entity.UpsertAttribute("lastname", "Jones");
            var query = new QueryExpression("contact");
            query.Criteria.AddCondition("lastname", ConditionOperator.Equal, "Jones");

            Assert.Equal("Jones", entity["lastname"]);
            // Eq is expected to ignore case and to give false against null.
            Assert.True("TRUE".Eq("true"));
            Assert.False("true".Eq(null));
            Assert.Contains("<EntityName>contact</EntityName>", query.ToDebugString());
        }
    }
}
