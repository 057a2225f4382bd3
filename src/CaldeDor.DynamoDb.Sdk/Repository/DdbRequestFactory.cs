/*
 * Builds AWS SDK DynamoDB request objects for one table layout, described by a primary TableIndex
 * and optional secondary indexes. Put and update paths first stamp the item's audit fields through
 * UpdateSystemFields, which changes the caller's dictionary in place. Deletes are soft: they are
 * updates that set isDeleted and the last-saved fields. Keys use the primary index unless a range
 * query names another index, which GetIndex resolves. Updates produce one plain attribute-update
 * request, followed by one expression-based request per condition, all sharing the same key.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Amazon.DynamoDBv2;
using Amazon.DynamoDBv2.Model;

using CaldeDor.DynamoDb.Sdk.Entities;
using CaldeDor.DynamoDb.Sdk.Conditions;
using CaldeDor.DynamoDb.Sdk.Extensions;
using CaldeDor.DynamoDb.Sdk.Table;

namespace CaldeDor.DynamoDb.Sdk.Repository
{
    public class DdbRequestFactory : IDdbRequestFactory
    {
        protected TableIndex PrimaryIndex { get; private set; }
        /// <summary>
        /// Searched by name in GetIndex; the primary index is used whenever no name is given.
        /// </summary>
        protected IList<TableIndex> Indexes { get; private set; }

        public DdbRequestFactory(TableIndex primaryIndex, IList<TableIndex> indexes)
        {            
            Ensure.Argument.NotNull(primaryIndex, "primaryIndex");

            PrimaryIndex = primaryIndex;
            // A null list becomes empty, so any later lookup by index name fails in GetIndex's
            // Single rather than with a null reference.
            Indexes = indexes ?? new List<TableIndex>();
        }

        /// <summary>
        /// Full-table scan request that sets no filter, limit or start key.
        /// </summary>
        public ScanRequest CreateGetAllRequest(String tableName)
        {
            return new ScanRequest
            {
                TableName = tableName
            };
        }

        public PutItemRequest CreatePutRequest(String tableName, Dictionary<String, AttributeValue> item, Guid createdBy)
        {
            // Stamps audit fields into the caller's dictionary before it is attached, so the
            // request writes that same changed instance.
            UpdateSystemFields(item, createdBy);

            return new PutItemRequest
            {
                TableName = tableName,
                Item = item
            };
        }

        public IList<UpdateItemRequest> CreateUpdateRequests
            (String tableName, Dictionary<String, AttributeValue> item, Guid updatedBy, IList<String> keysForIncrementalUpdate, IList<DdbAttributeCondition> conditions)
        {
            // Nulls become empty lists so the Any/Contains checks and the per-condition Select
            // below need no null checks.
            conditions = conditions ?? new List<DdbAttributeCondition>();
            keysForIncrementalUpdate = keysForIncrementalUpdate ?? new List<String>();

            // Runs before the attribute map is built so the stamped audit fields are included in
            // the main request.
            UpdateSystemFields(item, updatedBy);

            var index = GetIndex();

            // Copies the hash value, and the range value if the index has one, straight from the
            // item; a missing key attribute throws KeyNotFoundException.
            var key = CreateKey(item, index);
            var attrs = CreateAttributeValueUpdates(item, index, keysForIncrementalUpdate, conditions);

            var requests = new List<UpdateItemRequest>
            {
                new UpdateItemRequest
                {
                    TableName = tableName,
                    Key = key,
                    AttributeUpdates = attrs
                }
            };

            // Each condition becomes its own request, with its own update and condition
            // expressions on the same key, placed after the main request. With two conditions the
            // list holds three requests.
            requests.AddRange(conditions.Select(condition => new UpdateItemRequest
            {
                TableName = tableName,
                Key = key,
                UpdateExpression = condition.GetUpdateExpression(),
                ConditionExpression = condition.GetConditionExpression(),
                ExpressionAttributeNames = condition.GetExpressionAttributeNames(),
                ExpressionAttributeValues = condition.GetExpressionAttributeValues(item)
            }));

            return requests;
        }

        /// <summary>
        /// Looks up by hash key only, always against the primary index.
        /// </summary>
        public GetItemRequest CreateGetRequest<THash>(String tableName, THash hashKey)
        {
            var index = GetIndex();
            var key = CreateKey(hashKey, index);

            return new GetItemRequest
            {
                TableName = tableName,
                Key = key
            };
        }

        public GetItemRequest CreateGetRequest<THash, TRange>(String tableName, THash hashKey, TRange rangeKey)
        {
            var index = GetIndex();
            var key = CreateKey(hashKey, rangeKey, index);

            return new GetItemRequest
            {
                TableName = tableName,
                Key = key
            };
        }

        /// <summary>
        /// Soft delete: builds an update rather than a DeleteItemRequest, so the item stays in the
        /// table with isDeleted set to true.
        /// </summary>
        public UpdateItemRequest CreateDeleteRequest<THash>(String tableName, THash hashKey, Guid deletedBy)
        {
            var attrs = CreateDeleteAttributes(deletedBy);

            var index = GetIndex();
            var key = CreateKey(hashKey, index);

            return new UpdateItemRequest
            {
                TableName = tableName,
                Key = key,
                AttributeUpdates = attrs
            };
        }

        public UpdateItemRequest CreateDeleteRequest<THash, TRange>(String tableName, THash hashKey, TRange rangeKey, Guid deletedBy)
        {
            var attrs = CreateDeleteAttributes(deletedBy);

            var index = GetIndex();
            var key = CreateKey(hashKey, rangeKey, index);

            return new UpdateItemRequest
            {
                TableName = tableName,
                Key = key,
                AttributeUpdates = attrs
            };
        }

        /// <summary>
        /// Matches items whose hash equals hashKey and whose range lies between rangeFrom and
        /// rangeTo, both ends inclusive under DynamoDB's BETWEEN. A null indexName queries the
        /// primary index; otherwise the named index must exist exactly once.
        /// </summary>
        public QueryRequest CreateGetRangeRequest<THash, TRange>(String tableName, THash hashKey, TRange rangeFrom, TRange rangeTo, String indexName = null)
        {            
            var index = GetIndex(indexName);

            var conditions = new Dictionary<String, Condition>
            {
                { index.HashAttributeName, new Condition { AttributeValueList = new List<AttributeValue> { ToAttributeValue(hashKey) }, ComparisonOperator = ComparisonOperator.EQ }},
                { index.RangeAttributeName, new Condition { AttributeValueList = new List<AttributeValue> { ToAttributeValue(rangeFrom), ToAttributeValue(rangeTo) }, ComparisonOperator = ComparisonOperator.BETWEEN }}
            };

            return new QueryRequest
            {
                TableName = tableName,
                IndexName = index.IndexName,
                KeyConditions = conditions
            };
        }

        /// <summary>
        /// Same as the range overload but with no range condition, so it matches every item under
        /// the hash key.
        /// </summary>
        public QueryRequest CreateGetRangeRequest<THash>(String tableName, THash hashKey, String indexName = null)
        {
            var index = GetIndex(indexName);

            var conditions = new Dictionary<String, Condition>
            {
                { index.HashAttributeName, new Condition { AttributeValueList = new List<AttributeValue> { ToAttributeValue(hashKey) }, ComparisonOperator = ComparisonOperator.EQ }}
            };

            return new QueryRequest
            {
                TableName = tableName,
                IndexName = index.IndexName,
                KeyConditions = conditions
            };
        }

        /// <summary>
        /// id, createdDate and createdBy are set only when absent, so values already in the item
        /// are kept; lastSavedDate and lastSavedBy are always overwritten. DateTime.UtcNow is read
        /// separately for each date, so on a new item createdDate and lastSavedDate can differ by a
        /// few ticks.
        /// </summary>
        protected internal virtual void UpdateSystemFields(IDictionary<String, AttributeValue> item, Guid createdBy)
        {
            if (!item.ContainsKey(SystemFields.Id))
            {
                item[SystemFields.Id] = ToAttributeValue(Guid.NewGuid());
            }

            if (!item.ContainsKey(SystemFields.CreatedDate))
            {
                item[SystemFields.CreatedDate] = ToAttributeValue(DateTime.UtcNow);
            }

            if (!item.ContainsKey(SystemFields.CreatedBy))
            {
                item[SystemFields.CreatedBy] = ToAttributeValue(createdBy);
            }

            item[SystemFields.LastSavedDate] = ToAttributeValue(DateTime.UtcNow);
            item[SystemFields.LastSavedBy] = ToAttributeValue(createdBy);
        }

        /// <summary>
        /// Writes lastSavedBy, lastSavedDate and isDeleted = true with PUT; no other attribute is
        /// touched.
        /// </summary>
        protected virtual Dictionary<String, AttributeValueUpdate> CreateDeleteAttributes(Guid deletedBy)
        {
            return new Dictionary<String, AttributeValueUpdate>
            {
                {
                    SystemFields.LastSavedBy,
                    new AttributeValueUpdate
                    {
                        Action = AttributeAction.PUT,
                        Value = ToAttributeValue(deletedBy)
                    }
                },
                {
                    SystemFields.LastSavedDate,
                    new AttributeValueUpdate
                    {
                        Action = AttributeAction.PUT,
                        Value = ToAttributeValue(DateTime.UtcNow)
                    }
                },
                {
                    SystemFields.IsDeleted,
                    new AttributeValueUpdate
                    {
                        Action = AttributeAction.PUT,
                        Value = ToAttributeValue(true)
                    }
                }
            };
        }

        /// <summary>
        /// Keeps every item attribute except two groups: those named by a condition, which the
        /// conditional requests write instead, and the index's hash and range attributes, which
        /// DynamoDB does not accept as attribute updates. Keys listed for incremental update use
        /// ADD, so a stored count of 4 with an item value of 1 becomes 5. All other attributes use
        /// PUT and replace the stored value.
        /// </summary>
        private Dictionary<String, AttributeValueUpdate> CreateAttributeValueUpdates
            (Dictionary<String, AttributeValue> item, TableIndex index, IEnumerable<String> keysForIncrementalUpdate, IEnumerable<DdbAttributeCondition> conditions)
        {
            return item
                .Where(a => !conditions.Any(c => c.AttributeName.Equals(a.Key))
                    && !a.Key.Equals(index.HashAttributeName) && !a.Key.Equals(index.RangeAttributeName))
                .ToDictionary(pair => pair.Key, pair => new AttributeValueUpdate
                {
                    Action = keysForIncrementalUpdate.Contains(pair.Key) ? AttributeAction.ADD : AttributeAction.PUT,
                    Value = pair.Value
                });
        }

        protected virtual Dictionary<String, AttributeValue> CreateKey<THash>(THash hashKey, TableIndex index)
        {
            return new Dictionary<String, AttributeValue>
            {
                { index.HashAttributeName, ToAttributeValue(hashKey) }
            };
        }

        /// <summary>
        /// Builds the hash-only key first, then adds the range attribute to that same dictionary.
        /// </summary>
        protected virtual Dictionary<String, AttributeValue> CreateKey<THash, TRange>(THash hashKey, TRange rangeKey, TableIndex index)
        {
            var key = CreateKey(hashKey, index);
            key[index.RangeAttributeName] = ToAttributeValue(rangeKey);

            return key;
        }

        private Dictionary<String, AttributeValue> CreateKey(Dictionary<String, AttributeValue> item, TableIndex index)
        {
            var key = new Dictionary<String, AttributeValue>
            {
                { index.HashAttributeName, item[index.HashAttributeName] }
            };

            // Hash-only indexes have no range name, so the key then holds a single attribute.
            if (index.RangeAttributeName != null)
            {
                key[index.RangeAttributeName] = item[index.RangeAttributeName];
            }

            return key;
        }

        /// <summary>
        /// Single conversion point for key and audit values, delegating to the CreateAttributeValue
        /// extension.
        /// </summary>
        protected virtual AttributeValue ToAttributeValue<TValue>(TValue value)
        {
            return value.CreateAttributeValue();
        }

        /// <summary>
        /// Null selects the primary index. Names match case-insensitively, and Single throws when
        /// no index, or more than one, has the name.
        /// </summary>
        protected TableIndex GetIndex(String indexName = null)
        {
            if (indexName == null)
            {
                return PrimaryIndex;
            }

            return Indexes.Single(i => i.IndexName.Equals(indexName, StringComparison.InvariantCultureIgnoreCase));
        }
    }
}
