/*
 * Integration tests of DynamoDbTableManager against the same endpoint as the repository tests.
 * They create a table through the manager and check that GetTables and GetTableDescription read
 * back its capacity, keys and indexes. They change capacity, delete a table, and check how a table
 * billed per request is described. Table names carry a new Guid, so runs do not collide.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Amazon.DynamoDBv2;
using Amazon.DynamoDBv2.Model;
using CaldeDor.DynamoDb.Sdk.Table;
using Xunit;

namespace CaldeDor.DynamoDb.Sdk.Tests
{
    public class TableManagerTests
    {
        private readonly Amazon.DynamoDBv2.IAmazonDynamoDB _client = Ddb.Client();

        [Fact]
        public void CreatedTableWithIndexesReadsBack()
        {
            var manager = new DynamoDbTableManager(_client);
            var name = "t" + Guid.NewGuid().ToString("N");

            // Read capacity 3, write capacity 4, a hash-and-range primary key, plus the byCount
            // local index and the byNote global index.
            manager.CreateTable(new DynamoDbTableDescription(name, new TableProvisioning(3, 4), Ddb.HashRangeIndex, new[] { Ddb.LocalIndex }, new[] { Ddb.GlobalIndex }));

            // GetTables returns every table on the endpoint, so the new one is picked out by name.
            var table = manager.GetTables().Single(t => t.Name == name);
            Assert.Equal((3L, 4L), (table.TableProvisioning.ReadCapacity, table.TableProvisioning.WriteCapacity));
            Assert.Equal(("name", "S", "date", "S"), Keys(table.PrimaryIndex));
            Assert.Equal(("byCount", ("name", "S", "count", "N")), (table.LocalIndexes.Single().IndexName, Keys(table.LocalIndexes.Single())));
            Assert.Equal(("byNote", ("note", "S", "date", "S")), (table.GlobalIndexes.Single().IndexName, Keys(table.GlobalIndexes.Single())));
            // name and date are keys in several indexes, yet the exact list of four expects each
            // key attribute to be defined only once.
            var attributes = _client.DescribeTable(name).Table.AttributeDefinitions.Select(a => a.AttributeName).OrderBy(a => a);
            Assert.Equal(new[] { "count", "date", "name", "note" }, attributes);
        }

        [Fact]
        public void SetProvisioningThenDeleteTable()
        {
            var manager = new DynamoDbTableManager(_client);
            var name = Ddb.CreateTable(_client, Ddb.HashIndex);
            var other = Ddb.CreateTable(_client, Ddb.HashIndex);

            manager.SetProvisioning(name, new TableProvisioning(7, 9));
            // Changing throughput puts the table into UPDATING, so the test waits before reading
            // the new capacity back.
            Ddb.WaitUntilActive(_client, name);

            var provisioning = manager.GetTableDescription(name).TableProvisioning;
            Assert.Equal((7L, 9L), (provisioning.ReadCapacity, provisioning.WriteCapacity));

            manager.DeleteTable(name);
            // Deletion is asynchronous; ListTables is polled for up to ten seconds until the name
            // disappears.
            Assert.True(SpinWait.SpinUntil(() => !_client.ListTables().TableNames.Contains(name), TimeSpan.FromSeconds(10)));

            var names = manager.GetTables().Select(t => t.Name).ToList();
            Assert.DoesNotContain(name, names);
            // Only the named table goes; the second table created above must still be listed.
            Assert.Contains(other, names);
        }

        [Fact]
        public void OnDemandTableIsDescribedWithoutProvisioning()
        {
            var manager = new DynamoDbTableManager(_client);
            var name = "t" + Guid.NewGuid().ToString("N");
            // Built directly with the client because the on-demand billing mode is set here on the
            // request, and the manager's table descriptions are built with a capacity.
            _client.CreateTable(new CreateTableRequest
            {
                TableName = name,
                BillingMode = BillingMode.PAY_PER_REQUEST,
                KeySchema = new List<KeySchemaElement> { new KeySchemaElement("name", KeyType.HASH) },
                AttributeDefinitions = new List<AttributeDefinition> { new AttributeDefinition("name", ScalarAttributeType.S) }
            });
            Ddb.WaitUntilActive(_client, name);

            // A table billed per request has no capacity, and both ways of describing it report
            // null provisioning.
            Assert.Null(manager.GetTableDescription(name).TableProvisioning);
            Assert.Null(manager.GetTables().Single(t => t.Name == name).TableProvisioning);
        }

        private static (string, string, string, string) Keys(TableIndex index)
        {
            // The null-conditional operators yield null for the range attribute of a hash-only
            // index instead of throwing.
            return (index.HashAttributeName, index.HashAttributeType?.Value, index.RangeAttributeName, index.RangeAttributeType?.Value);
        }
    }
}
