/*
 * Shared test fixtures: an entity with four own fields, the mapper that turns it into DynamoDB
 * items and back, a repository that puts each month in its own table, and Ddb helpers. The helpers
 * hold the key layouts, create the client and tables, and build repositories. Tests create a table
 * with Ddb.CreateTable and then build a repository with Ddb.Repository using the same primary
 * index. Any secondary index a test queries is passed to both helpers.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Amazon.DynamoDBv2;
using Amazon.DynamoDBv2.Model;
using Amazon.Runtime;
using CaldeDor.DynamoDb.Sdk.Entities;
using CaldeDor.DynamoDb.Sdk.Repository;
using CaldeDor.DynamoDb.Sdk.Table;
using Xunit;

namespace CaldeDor.DynamoDb.Sdk.Tests
{
    /// <summary>
    /// Besides these fields, it inherits ID, CreatedBy, CreatedDate, LastSavedBy and LastSavedDate
    /// from DdbEntityBase, which the repository fills on save.
    /// </summary>
    public class TestEntity : DdbEntityBase
    {
        public string Name { get; set; }
        public int Count { get; set; }
        public DateTime Date { get; set; }
        public string Note { get; set; }
    }

    public class TestEntityMapper : AbstractDdbObjectMapper<TestEntity>
    {
        /// <summary>
        /// Note is written only when set, so items without one have no "note" attribute; they stay
        /// out of the byNote index, and an IsNull condition on "note" holds for them.
        /// </summary>
        protected override void MapSpecifiedForEntityFields(TestEntity from, Dictionary<string, AttributeValue> to)
        {
            to["name"] = ToAttributeValue(from.Name);
            to["count"] = ToAttributeValue(from.Count);
            to["date"] = ToAttributeValue(from.Date);
            if (from.Note != null) to["note"] = ToAttributeValue(from.Note);
        }

        /// <summary>
        /// count is parsed straight from its number string; a missing note attribute gives a null
        /// Note.
        /// </summary>
        protected override TestEntity MapSpecifiedForEntityFields(IDictionary<string, AttributeValue> ddbObject)
        {
            return new TestEntity
            {
                Name = ExtractString(ddbObject, "name"),
                Count = int.Parse(ddbObject["count"].N),
                Date = ExtractDateTime(ddbObject, "date"),
                Note = ddbObject.TryGetValue("note", out var note) ? note.S : null
            };
        }
    }

    /// <summary>
    /// The table key is a DateTime, so each entity goes to the table of its Date's month.
    /// </summary>
    public class MonthlyTestEntityRepository : TableKeyShardedRepositoryApi<TestEntity, DateTime>
    {
        private readonly string _prefix;

        public MonthlyTestEntityRepository(IDynamoDbRepositoryApi<TestEntity> repositoryApi, string prefix) : base(repositoryApi)
        {
            _prefix = prefix;
        }

        protected override string TableName(DateTime tableKey)
        {
            // For example, a Jan20 2026 key gives prefix + "202601".
            return _prefix + tableKey.ToString("yyyyMM");
        }

        /// <summary>
        /// Put finds the target table from the entity itself, through its Date.
        /// </summary>
        protected override void ExtractValues(TestEntity entity, out DateTime tableKey)
        {
            tableKey = entity.Date;
        }
    }

    public static class Ddb
    {
        /// <summary>
        /// Hash key only, on "name"; range attribute and type are null.
        /// </summary>
        public static readonly TableIndex HashIndex = new TableIndex("name", ScalarAttributeType.S, null, null);
        public static readonly TableIndex HashRangeIndex = new TableIndex("name", ScalarAttributeType.S, "date", ScalarAttributeType.S);
        /// <summary>
        /// A local index has to share the table's hash key "name"; it adds "count" as a number
        /// range key.
        /// </summary>
        public static readonly TableIndex LocalIndex = new TableIndex("byCount", "name", ScalarAttributeType.S, "count", ScalarAttributeType.N);
        /// <summary>
        /// Global index keyed by note, with date as range; GetRange with "byNote" queries it.
        /// </summary>
        public static readonly TableIndex GlobalIndex = new TableIndex("byNote", "note", ScalarAttributeType.S, "date", ScalarAttributeType.S);

        public static IAmazonDynamoDB Client()
        {
            // Fails at once with a clear message when the endpoint variable is missing, rather
            // than sending requests to a default endpoint.
            var url = Environment.GetEnvironmentVariable("DYNAMODB_SERVICE_URL")
                ?? throw new InvalidOperationException("DYNAMODB_SERVICE_URL is not set: run the tests through stubs/with-dynamodb");
            return new AmazonDynamoDBClient(new BasicAWSCredentials("test", "test"), new AmazonDynamoDBConfig { ServiceURL = url });
        }

        /// <summary>
        /// Without a given name, the table gets "t" plus 32 hex digits. Capacity is 5 and 5, local
        /// indexes are never passed, and the method returns only once the table is ACTIVE.
        /// </summary>
        public static string CreateTable(IAmazonDynamoDB client, TableIndex primaryIndex, TableIndex[] globalIndexes = null, string name = null)
        {
            name = name ?? "t" + Guid.NewGuid().ToString("N");
            new DynamoDbTableManager(client).CreateTable(new DynamoDbTableDescription(
                name, new TableProvisioning(5, 5), primaryIndex, globalIndexes: globalIndexes));
            WaitUntilActive(client, name);
            return name;
        }

        public static void WaitUntilActive(IAmazonDynamoDB client, string name)
        {
            // Polls DescribeTable for up to ten seconds and fails the test if the table never
            // becomes ACTIVE.
            Assert.True(SpinWait.SpinUntil(() => client.DescribeTable(name).Table.TableStatus == TableStatus.ACTIVE, TimeSpan.FromSeconds(10)));
        }

        public static DynamoDbRepositoryApi<TestEntity> Repository(IAmazonDynamoDB client, TableIndex primaryIndex, params TableIndex[] indexes)
        {
            // The request factory gets the primary index and any extra indexes, and tests pass the
            // same set they created the table with.
            return new DynamoDbRepositoryApi<TestEntity>(client, new TestEntityMapper(), new DdbRequestFactory(primaryIndex, indexes));
        }
    }
}
