/*
 * Declares entity-level read, write and query operations over DynamoDB, each naming its table
 * explicitly. The members match IDdbRequestFactory's builders one for one, taking the same key,
 * user id, incremental-key and condition arguments but returning entities or nothing instead of
 * requests.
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
    public interface IDynamoDbRepositoryApi<T> where T : EntityBase
    {
        List<T> GetAll(string tableName);

        T Get<THash>(string tableName, THash hashKey);

        T Get<THash, TRange>(string tableName, THash hashKey, TRange rangeKey);

        void Put(string tableName, T entity, Guid createdBy);

        /// <summary>
        /// keysForIncrementalUpdate and conditions have the same shape as in
        /// IDdbRequestFactory.CreateUpdateRequests.
        /// </summary>
        void Update(string tableName, T entity, Guid updatedBy, IList<string> keysForIncrementalUpdate, IList<DdbAttributeCondition> conditions);

        void Delete<THash>(string tableName, THash hashKey, Guid deletedBy);

        void Delete<THash, TRange>(string tableName, THash hashKey, TRange rangeKey, Guid deletedBy);

        IList<T> GetRange<THash>(string tableName, THash hashKey, string indexName = null);

        IList<T> GetRange<THash, TRange>(string tableName, THash hashKey, TRange rangeFrom, TRange rangeTo, string indexName = null);
    }
}
