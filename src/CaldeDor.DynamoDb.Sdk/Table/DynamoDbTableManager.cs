/*
 * Wraps an IAmazonDynamoDB client to create, delete, list and describe tables and to change their
 * throughput. Outgoing calls translate DynamoDbTableDescription and TableIndex into SDK schema
 * objects through CreateKeySchema and CreateAttributeDefinitions. Incoming responses are turned
 * back through the private GetTableDescription overload and GetRepositoryIndex. Every call checks
 * the response's HTTP status and throws a plain Exception carrying the status and AWS request id
 * when it is not OK. The manager owns the client it is given and disposes it in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Amazon.Runtime;

namespace CaldeDor.DynamoDb.Sdk.Table
{
    using Amazon.DynamoDBv2;
    using Amazon.DynamoDBv2.Model;

    using CaldeDor.DynamoDb.Sdk.Entities;
    using CaldeDor.DynamoDb.Sdk.Repository;
    using CaldeDor.Repositories;

    public class DynamoDbTableManager : IDisposable
    {
        /// <summary>
        /// Disposed by Dispose, so a client shared with other code becomes unusable once this
        /// manager is disposed.
        /// </summary>
        private readonly IAmazonDynamoDB _dynamoDbClient;

        public DynamoDbTableManager(IAmazonDynamoDB ddbClient)
        {
            Ensure.Argument.NotNull(ddbClient);
            _dynamoDbClient = ddbClient;
        }

        /// <summary>
        /// Lets subclasses and code in the same assembly issue calls through the same client.
        /// </summary>
        protected internal IAmazonDynamoDB DynamoDbClient
        {
            get
            {
                return _dynamoDbClient;
            }
        }

        /// <summary>
        /// Requires a non-null TableProvisioning, because its capacities are read for the table and
        /// again for each global index. Descriptions read back from pay-per-request tables carry
        /// null there. The call returns once DynamoDB accepts the request and does not wait for the
        /// table to become ACTIVE.
        /// </summary>
        public void CreateTable(DynamoDbTableDescription tableDescription)
        {
            Ensure.Argument.NotNull(tableDescription, "tableDescription");

            List<KeySchemaElement> primaryIndex = CreateKeySchema(tableDescription.PrimaryIndex);

            // Local indexes get no throughput of their own. Both kinds project ALL attributes,
            // whatever they projected when a description was read back.
            List<LocalSecondaryIndex> localIndexes =
                tableDescription
                    .LocalIndexes
                    .Select(
                        i =>
                        new LocalSecondaryIndex
                            {
                                IndexName = i.IndexName,
                                KeySchema = CreateKeySchema(i),
                                Projection = new Projection { ProjectionType = ProjectionType.ALL }
                            })
                    .ToList();

            // Every global index is given the same read and write capacity as the table itself.
            List<GlobalSecondaryIndex> globalIndexes =
                tableDescription
                    .GlobalIndexes
                    .Select(
                        i =>
                        new GlobalSecondaryIndex
                        {
                            IndexName = i.IndexName,
                            KeySchema = CreateKeySchema(i),
                            Projection = new Projection { ProjectionType = ProjectionType.ALL },
                            ProvisionedThroughput =
                                new ProvisionedThroughput(
                                tableDescription.TableProvisioning.ReadCapacity,
                                tableDescription.TableProvisioning.WriteCapacity)
                        })
                    .ToList();

            // An attribute can be a key in several indexes, so definitions are grouped by name and
            // the first one is kept. Local indexes come first, then global, then primary. For
            // example, if "Id" is the table's hash key and also an LSI hash key, only the LSI's
            // definition of "Id" is sent.
            List<AttributeDefinition> allAttributes =
                tableDescription
                    .LocalIndexes
                    .SelectMany(CreateAttributeDefinitions)
                    .Union(
                        tableDescription
                            .GlobalIndexes
                            .SelectMany(CreateAttributeDefinitions))
                    .Union(CreateAttributeDefinitions(tableDescription.PrimaryIndex))
                    .GroupBy(a => a.AttributeName)
                    .Select(g => g.First())
                    .ToList();

            var request = new CreateTableRequest
                              {
                                  AttributeDefinitions = allAttributes,
                                  KeySchema = primaryIndex,
                                  LocalSecondaryIndexes = localIndexes.Any() ? localIndexes : null,
                                  GlobalSecondaryIndexes = globalIndexes.Any() ? globalIndexes : null,
                                  TableName = tableDescription.Name,
                                  ProvisionedThroughput =
                                      new ProvisionedThroughput(
                                      tableDescription.TableProvisioning.ReadCapacity,
                                      tableDescription.TableProvisioning.WriteCapacity)
                              };

            CreateTableResponse response = _dynamoDbClient.CreateTable(request);

            // Error responses usually surface as SDK exceptions before this point; this check
            // turns any other non-OK status into an Exception that keeps the request id for
            // tracing.
            if (response.HttpStatusCode != HttpStatusCode.OK)
            {
                string message =
                    string.Format(
                        "Unable to create repository. Http code: {0}. AWS request ID: {1}",
                        response.HttpStatusCode,
                        response.ResponseMetadata.RequestId);
                throw new Exception(message);
            }
        }

        /// <summary>
        /// Like CreateTable, this returns once the request is accepted; it does not wait for the
        /// table to be gone.
        /// </summary>
        public void DeleteTable(string tableName)
        {
            Ensure.Argument.NotNullOrEmpty(tableName, "tableName");

            var request = new DeleteTableRequest { TableName = tableName };

            DeleteTableResponse response = _dynamoDbClient.DeleteTable(request);

            if (response.HttpStatusCode != HttpStatusCode.OK)
            {
                string message =
                    string.Format(
                        "Unable to delete repository. Http code: {0}. AWS request ID: {1}",
                        response.HttpStatusCode,
                        response.ResponseMetadata.RequestId);
                throw new Exception(message);
            }
        }

        /// <summary>
        /// Pages through ListTables, then issues one DescribeTable call per name. If pages return
        /// 100, 100 and 50 names, that is three ListTables calls followed by 250 DescribeTable
        /// calls. Any failing call throws, and nothing gathered so far is returned.
        /// </summary>
        public List<DynamoDbTableDescription> GetTables()
        {
            var tablesNames = new List<string>();

            // null asks for the first page; afterwards this holds the last name returned, which
            // becomes the exclusive start of the next page.
            string lastReadTableName = null;
            do
            {
                ListTablesResponse response = _dynamoDbClient.ListTables(lastReadTableName);

                if (response.HttpStatusCode != HttpStatusCode.OK)
                {
                    string message =
                        string.Format(
                            "Unable get tables list. Http code: {0}. AWS request ID: {1}",
                            response.HttpStatusCode,
                            response.ResponseMetadata.RequestId);
                    throw new Exception(message);
                }

                // A null or blank LastEvaluatedTableName marks the final page and ends the loop.
                lastReadTableName = response.LastEvaluatedTableName;
                tablesNames.AddRange(response.TableNames);
            }
            while (!string.IsNullOrWhiteSpace(lastReadTableName));


            return tablesNames.Select(GetTableDescription).ToList();
        }

        /// <summary>
        /// Throws on a non-OK status, then converts the SDK model through the private overload
        /// below, so the same rules apply as in GetTables and SetProvisioning.
        /// </summary>
        public DynamoDbTableDescription GetTableDescription(string tableName)
        {
            Ensure.Argument.NotNullOrEmpty(tableName, "tableName");

            DescribeTableResponse response = _dynamoDbClient.DescribeTable(tableName);

            if (response.HttpStatusCode != HttpStatusCode.OK)
            {
                string message =
                    string.Format(
                        "Unable to read table structure. Http code: {0}. AWS request ID: {1}",
                        response.HttpStatusCode,
                        response.ResponseMetadata.RequestId);
                throw new Exception(message);
            }

            return GetTableDescription(response.Table);
        }

        /// <summary>
        /// The TableProvisioning constructor has already rejected zero and negative capacities. The
        /// result is built from the TableDescription in the UpdateTable response, not from a fresh
        /// DescribeTable call.
        /// </summary>
        public DynamoDbTableDescription SetProvisioning(string tableName, TableProvisioning provisioning)
        {
            Ensure.Argument.NotNullOrEmpty(tableName, "tableName");
            Ensure.Argument.NotNull(provisioning, "provisioning");

            UpdateTableResponse response =
                _dynamoDbClient.UpdateTable(
                    tableName,
                    new ProvisionedThroughput(provisioning.ReadCapacity, provisioning.WriteCapacity));

            if (response.HttpStatusCode != HttpStatusCode.OK)
            {
                string message =
                    string.Format(
                        "Unable to set provisioning capacity. Http code: {0}. AWS request ID: {1}",
                        response.HttpStatusCode,
                        response.ResponseMetadata.RequestId);
                throw new Exception(message);
            }

            return GetTableDescription(response.TableDescription);
        }

        /// <summary>
        /// Converts the SDK table model. The primary key becomes an index with a null name, and
        /// each secondary index is rebuilt from its key schema using the table-level attribute
        /// definitions, since secondary indexes carry no types of their own.
        /// </summary>
        private static DynamoDbTableDescription GetTableDescription(TableDescription tableDescription)
        {
            List<KeySchemaElement> primaryKeySchema = tableDescription.KeySchema;
            List<AttributeDefinition> attributes = tableDescription.AttributeDefinitions;

            TableIndex primaryIndex = GetRepositoryIndex(null, primaryKeySchema, attributes);

            var globalIndexes = new List<TableIndex>();
            if (tableDescription.GlobalSecondaryIndexes != null)
            {
                globalIndexes.AddRange(
                    tableDescription.GlobalSecondaryIndexes.Select(
                        index => new TableIndex(GetRepositoryIndex(index.IndexName, index.KeySchema, attributes))));
            }

            var localIndexes = new List<TableIndex>();
            if (tableDescription.LocalSecondaryIndexes != null)
            {
                localIndexes.AddRange(
                    tableDescription.LocalSecondaryIndexes.Select(
                        index => new TableIndex(GetRepositoryIndex(index.IndexName, index.KeySchema, attributes))));
            }

            // Provisioning is null only when a billing summary is present and reports
            // PAY_PER_REQUEST. Otherwise missing capacity values become 0, which the
            // TableProvisioning constructor rejects with ArgumentOutOfRangeException.
            var provisioning = tableDescription.BillingModeSummary?.BillingMode == BillingMode.PAY_PER_REQUEST
                ? null
                : new TableProvisioning(
                    tableDescription.ProvisionedThroughput.ReadCapacityUnits.GetValueOrDefault(),
                    tableDescription.ProvisionedThroughput.WriteCapacityUnits.GetValueOrDefault());

            return new DynamoDbTableDescription(
                tableDescription.TableName,
                provisioning,
                tableDescription.TableSizeBytes.GetValueOrDefault(),
                tableDescription.ItemCount.GetValueOrDefault(),
                primaryIndex,
                localIndexes,
                globalIndexes);
        }

        /// <summary>
        /// Takes the first HASH and the first RANGE element of the key schema and looks up each
        /// one's scalar type by attribute name. A key element with no matching definition throws. A
        /// missing element leaves both its name and type null, so TableIndex leaves that flag
        /// unset.
        /// </summary>
        private static TableIndex GetRepositoryIndex(
            string indexName,
            List<KeySchemaElement> keySchema,
            List<AttributeDefinition> attributes)
        {
            AttributeDefinition hashKeyAttribute = null;
            KeySchemaElement hashKey = keySchema.FirstOrDefault(e => e.KeyType == KeyType.HASH);
            if (hashKey != null)
            {
                hashKeyAttribute = attributes.FirstOrDefault(a => a.AttributeName == hashKey.AttributeName);

                if (hashKeyAttribute == null)
                {
                    throw new Exception(
                        string.Format("Unable to get primary hash key attribute for the hash key \"{0}\"", hashKey));
                }
            }

            AttributeDefinition rangeKeyAttribute = null;
            KeySchemaElement rangeKey = keySchema.FirstOrDefault(e => e.KeyType == KeyType.RANGE);
            if (rangeKey != null)
            {
                rangeKeyAttribute = attributes.FirstOrDefault(a => a.AttributeName == rangeKey.AttributeName);

                if (rangeKeyAttribute == null)
                {
                    throw new Exception(
                        string.Format("Unable to get primary key range attribute for the range key \"{0}\"", rangeKey));
                }
            }

            return new TableIndex(
                indexName,
                hashKey == null ? null : hashKey.AttributeName,
                hashKeyAttribute == null ? null : hashKeyAttribute.AttributeType,
                rangeKey == null ? null : rangeKey.AttributeName,
                rangeKeyAttribute == null ? null : rangeKeyAttribute.AttributeType);
        }

        /// <summary>
        /// Produces one definition for each key part flagged in IndexType. For example, hash "Id"
        /// of type S and range "Ts" of type N give two definitions, while a null index gives none.
        /// </summary>
        private static IEnumerable<AttributeDefinition> CreateAttributeDefinitions(TableIndex fromIndex)
        {
            if (fromIndex == null)
            {
                return new AttributeDefinition[0];
            }
            var result = new List<AttributeDefinition>();

            if ((fromIndex.IndexType & IndexType.Hash) == IndexType.Hash)
            {
                result.Add(new AttributeDefinition { AttributeName = fromIndex.HashAttributeName, AttributeType = fromIndex.HashAttributeType });
            }

            if ((fromIndex.IndexType & IndexType.Range) == IndexType.Range)
            {
                result.Add(new AttributeDefinition { AttributeName = fromIndex.RangeAttributeName, AttributeType = fromIndex.RangeAttributeType });
            }

            return result;
        }

        /// <summary>
        /// Adds the hash element before the range element. Unlike CreateAttributeDefinitions, this
        /// does not accept a null index.
        /// </summary>
        private static List<KeySchemaElement> CreateKeySchema(TableIndex forIndex)
        {
            var keySchemaElements = new List<KeySchemaElement>();
            if ((forIndex.IndexType & IndexType.Hash) == IndexType.Hash)
            {
                keySchemaElements.Add(
                    new KeySchemaElement
                    {
                        AttributeName = forIndex.HashAttributeName,
                        KeyType = KeyType.HASH
                    });
            }
            if ((forIndex.IndexType & IndexType.Range) == IndexType.Range)
            {
                keySchemaElements.Add(
                    new KeySchemaElement
                    {
                        AttributeName = forIndex.RangeAttributeName,
                        KeyType = KeyType.RANGE
                    });
            }

            return keySchemaElements;
        }

        /// <summary>
        /// Disposes the client passed to the constructor, not a copy.
        /// </summary>
        public void Dispose()
        {
            _dynamoDbClient.Dispose();
        }
    }
}
