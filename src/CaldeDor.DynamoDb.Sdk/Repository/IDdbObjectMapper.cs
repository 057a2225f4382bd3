/*
 * Declares the two-way conversion between an entity derived from DdbEntityBase and a DynamoDB
 * attribute map.
 */
using System.Collections.Generic;
using Amazon.DynamoDBv2.Model;
using CaldeDor.DynamoDb.Sdk.Entities;

namespace CaldeDor.DynamoDb.Sdk.Repository
{
    public interface IDdbObjectMapper<T> where T : DdbEntityBase
    {
        T Map(IDictionary<string, AttributeValue> ddbObject);
        Dictionary<string, AttributeValue> Map(T entity);
    }
}
