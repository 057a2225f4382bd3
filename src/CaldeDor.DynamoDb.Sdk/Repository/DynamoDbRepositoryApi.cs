using System;
using System.Collections.Generic;
using System.Linq;

using Amazon;
using Amazon.DynamoDBv2;
using Amazon.DynamoDBv2.Model;
using Amazon.Runtime;

using CaldeDor.DynamoDb.Sdk.Entities;
using CaldeDor.DynamoDb.Sdk.Conditions;

namespace CaldeDor.DynamoDb.Sdk.Repository
{
    /// <summary>
    /// Typed repository over the low-level DynamoDB client. Reads hide soft-deleted items, and
    /// deletes only mark items.
    /// </summary>
    public sealed class DynamoDbRepositoryApi<T> : IDynamoDbRepositoryApi<T> where T : DdbEntityBase
    {
        private IAmazonDynamoDB DynamoDbClient { get; set; }
        private IDdbObjectMapper<T> ObjectMapper { get; set; }
        private IDdbRequestFactory RequestFactory { get; set; }
        /// <summary>
        /// Only a string isDeleted equal to "true" in any case hides an item. A value stored as
        /// another type leaves S null, so that item is still returned.
        /// </summary>
        private static Func<Dictionary<String, AttributeValue>, Boolean> NotDeleted { get { return (item => !item.ContainsKey(SystemFields.IsDeleted) || !String.Equals(item[SystemFields.IsDeleted].S, "true", StringComparison.InvariantCultureIgnoreCase));} }

        public DynamoDbRepositoryApi(IAmazonDynamoDB dynamoDbClient, IDdbObjectMapper<T> objectMapper, IDdbRequestFactory requestFactory)
        {
            Ensure.Argument.NotNull(dynamoDbClient, "dynamoDbClient");
            Ensure.Argument.NotNull(objectMapper, "objectMapper");
            Ensure.Argument.NotNull(requestFactory, "requestFactory");

            DynamoDbClient = dynamoDbClient;
            ObjectMapper = objectMapper;
            RequestFactory = requestFactory;
        }

        public List<T> GetAll(String tableName)
        {
            var request = RequestFactory.CreateGetAllRequest(tableName);

            var result = new List<T>();
            ScanResponse response = null;
            do
            {
                if (response != null)
                {
                    // Resumes the scan after the last key of the previous page. The loop ends when
                    // that key is null or empty.
                    request.ExclusiveStartKey = response.LastEvaluatedKey;
                }
                response = DynamoDbClient.Scan(request);

                CheckResponse(response);

                // Deleted items are filtered after reading, so a page can contribute fewer results
                // than the service returned.
                result.AddRange(response.Items.Where(NotDeleted).Select(ObjectMapper.Map));
            } while (response.LastEvaluatedKey != null && response.LastEvaluatedKey.Any());

            return result;
        }

        public T Get<THash>(String tableName, THash hashKey)
        {
            var request = RequestFactory.CreateGetRequest(tableName, hashKey);
            return GetItem(request);
        }

        public T Get<THash, TRange>(String tableName, THash hashKey, TRange rangeKey)
        {
            var request = RequestFactory.CreateGetRequest(tableName, hashKey, rangeKey);
            return GetItem(request);
        }

        public void Put(String tableName, T entity, Guid createdBy)
        {
            var item = ObjectMapper.Map(entity);
            var request = RequestFactory.CreatePutRequest(tableName, item, createdBy);

            var result = DynamoDbClient.PutItem(request);

            CheckResponse(result);
        }

        public void Update(String tableName, T entity, Guid updatedBy, IList<String> keysForIncrementalUpdate, IList<DdbAttributeCondition> conditions)
        {
            var item = ObjectMapper.Map(entity);
            var requests = RequestFactory.CreateUpdateRequests(tableName, item, updatedBy, keysForIncrementalUpdate, conditions);

            foreach (var request in requests)
            {
                // A failed condition skips only that one request. Any other exception stops the
                // loop, leaving earlier writes applied and later ones unsent.
                try
                {
                    UpdateItem(request);
                }
                catch (ConditionalCheckFailedException) { }
            }
        }

        public void Delete<THash>(String tableName, THash hashKey, Guid deletedBy)
        {
            var request = RequestFactory.CreateDeleteRequest(tableName, hashKey, deletedBy);

            UpdateItem(request);
        }

        public void Delete<THash, TRange>(String tableName, THash hashKey, TRange rangeKey, Guid deletedBy)
        {
            var request = RequestFactory.CreateDeleteRequest(tableName, hashKey, rangeKey, deletedBy);

            UpdateItem(request);
        }

        public IList<T> GetRange<THash>(String tableName, THash hashKey, String indexName = null)
        {
            var request = RequestFactory.CreateGetRangeRequest(tableName, hashKey, indexName);
            return GetRange(request);
        }

        public IList<T> GetRange<THash, TRange>(String tableName, THash hashKey, TRange rangeFrom, TRange rangeTo, String indexName = null)
        {
            var request = RequestFactory.CreateGetRangeRequest(tableName, hashKey, rangeFrom, rangeTo, indexName);
            return GetRange(request);
        }

        internal T GetItem(GetItemRequest request)
        {
            var response = DynamoDbClient.GetItem(request);

            CheckResponse(response);

            // A missing item and a soft-deleted item both yield null.
            if (response.Item == null || !NotDeleted(response.Item))
            {
                return null;
            }

            return ObjectMapper.Map(response.Item);
        }

        internal void UpdateItem(UpdateItemRequest request)
        {
            var response = DynamoDbClient.UpdateItem(request);

            CheckResponse(response);
        }

        internal IList<T> GetRange(QueryRequest request)
        {
            var result = new List<T>();
            QueryResponse response = null;
            do
            {
                if (response != null)
                {
                    // Same paging rule as GetAll: continue from LastEvaluatedKey until it is null
                    // or empty.
                    request.ExclusiveStartKey = response.LastEvaluatedKey;
                }
                response = DynamoDbClient.Query(request);

                CheckResponse(response);

                result.AddRange(response.Items.Where(NotDeleted).Select(ObjectMapper.Map));
            } while (response.LastEvaluatedKey != null && response.LastEvaluatedKey.Any());

            return result;
        }

        private void CheckResponse(AmazonWebServiceResponse response)
        {
            // Any status other than 200 throws, even when the client did not raise an error
            // itself.
            if (response.HttpStatusCode != System.Net.HttpStatusCode.OK)
            {
                // ResponseMetadata can be null, in which case the message shows "<empty>".
                var requestId = response.ResponseMetadata == null ? "<empty>" : response.ResponseMetadata.RequestId;
                throw new InvalidOperationException(String.Format("Unable to perfom request. Http status code '{0}'. Request Id: '{1}'", response.HttpStatusCode, requestId));
            }
        }
    }
}
