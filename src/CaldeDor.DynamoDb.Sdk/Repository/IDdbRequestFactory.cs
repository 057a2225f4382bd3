/*
 * Declares builders that produce DynamoDB SDK request objects for table-level item operations,
 * taking the table name on every call and leaving the sending to the caller. Deletes are typed as
 * UpdateItemRequest and take a deletedBy id, so deletion is expressed as an item update. Updates
 * come back as a list, so one logical update can yield several requests.
 */
using System;
using System.Collections.Generic;
using Amazon.DynamoDBv2;
using Amazon.DynamoDBv2.Model;
using Amazon.Runtime;
using CaldeDor.DynamoDb.Sdk.Conditions;
using CaldeDor.DynamoDb.Sdk.Entities;
using CaldeDor.Repositories;

namespace CaldeDor.DynamoDb.Sdk.Repository
{
    public interface IDdbRequestFactory
    {
        ScanRequest CreateGetAllRequest(string tableName);

        PutItemRequest CreatePutRequest(string tableName, Dictionary<string, AttributeValue> item, Guid createdBy);

        /// <summary>
        /// keysForIncrementalUpdate and conditions are handed to the implementation, which decides
        /// how they shape the returned requests and how many requests there are.
        /// </summary>
        IList<UpdateItemRequest> CreateUpdateRequests(
            string tableName,
            Dictionary<string, AttributeValue> item,
            Guid updatedBy,
            IList<string> keysForIncrementalUpdate,
            IList<DdbAttributeCondition> conditions);

        GetItemRequest CreateGetRequest<THash>(string tableName, THash hashKey);

        GetItemRequest CreateGetRequest<THash, TRange>(string tableName, THash hashKey, TRange rangeKey);

        /// <summary>
        /// Returns an UpdateItemRequest rather than a DeleteItemRequest, and so carries deletedBy
        /// like the create and update builders carry their user ids.
        /// </summary>
        UpdateItemRequest CreateDeleteRequest<THash>(string tableName, THash hashKey, Guid deletedBy);

        UpdateItemRequest CreateDeleteRequest<THash, TRange>(string tableName, THash hashKey, TRange rangeKey, Guid deletedBy);

        /// <summary>
        /// indexName defaults to null; the two-type overload below adds a rangeFrom to rangeTo
        /// bound on the range key.
        /// </summary>
        QueryRequest CreateGetRangeRequest<THash>(string tableName, THash hashKey, string indexName = null);

        QueryRequest CreateGetRangeRequest<THash, TRange>(
            string tableName,
            THash hashKey,
            TRange rangeFrom,
            TRange rangeTo,
            string indexName = null);
    }
}
