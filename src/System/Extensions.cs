using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace System
{
    public static class Extensions
    {
        /// <summary>
        ///    Insert or overwrite the attribute based on existence of existing key.
        /// </summary>
        /// <param name="inEntity">
        ///     the entity being updated.
        /// </param>
        /// <param name="inFieldName">
        ///     the key/field to set or update.
        /// </param>
        /// <param name="inFieldValue">
        ///     the value to set.
        /// </param>
        public static void UpsertAttribute(this Entity inEntity, string inFieldName, object inFieldValue)
        {
            // A null entity is ignored without error.
            if (inEntity != null)
            {
                // Attributes.Add throws on a duplicate key, so an existing key is overwritten
                // through the indexer instead.
                if (inEntity.Contains(inFieldName))
                    inEntity[inFieldName] = inFieldValue;
                else
                    inEntity.Attributes.Add(inFieldName, inFieldValue);
            }
        }

        /// <summary>
        /// Built once and shared, because constructing an XmlSerializer is costly.
        /// </summary>
        private static XmlSerializer xmls = new XmlSerializer(typeof(QueryExpression));
        public static string ToDebugString(this QueryExpression inQuery)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                using (XmlWriter writer = XmlWriter.Create(sb))
                {
                    xmls.Serialize(writer, inQuery);
                }

                return sb.ToString();
            }
            catch(Exception ex)
            {
                // Never throws: a failed serialization yields the error text instead.
                return "Could not serialize QueryExpression:" + ex.Message;
            }
        }

        public static bool Eq(this string source, string target)
        {
            if (source == target) //reference match or both null
                return true;
            else if (source == null || target == null) //one is null
                return false;
            else
                return source.Equals(target, StringComparison.OrdinalIgnoreCase);
        }
    }
}
