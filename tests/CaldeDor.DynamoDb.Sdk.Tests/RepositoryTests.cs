using System;
using System.Collections.Generic;
using System.Linq;
using CaldeDor.DynamoDb.Sdk.Conditions;
using CaldeDor.DynamoDb.Sdk.Table;
using Xunit;

namespace CaldeDor.DynamoDb.Sdk.Tests
{
    public class RepositoryTests
    {
        private static readonly Guid User = Guid.NewGuid();
        private static readonly DateTime Jan10 = new DateTime(2026, 1, 10, 8, 30, 0, DateTimeKind.Utc);
        private static readonly DateTime Jan20 = new DateTime(2026, 1, 20, 8, 30, 0, DateTimeKind.Utc);
        private static readonly DateTime Feb10 = new DateTime(2026, 2, 10, 8, 30, 0, DateTimeKind.Utc);

        private readonly Amazon.DynamoDBv2.IAmazonDynamoDB _client = Ddb.Client();

        [Fact]
        public void PutThenGetByHashKeyReturnsFieldsAndSystemFields()
        {
            var table = Ddb.CreateTable(_client, Ddb.HashIndex);
            var repository = Ddb.Repository(_client, Ddb.HashIndex);
            var before = DateTime.UtcNow.AddSeconds(-1);

            repository.Put(table, new TestEntity { Name = "a", Count = 7, Date = Jan10 }, User);
            repository.Put(table, new TestEntity { Name = "b", Count = 8, Date = Jan20 }, User);

            var entity = repository.Get(table, "a");
            Assert.Equal(("a", 7, Jan10), (entity.Name, entity.Count, entity.Date));
            Assert.NotEqual(Guid.Empty, entity.ID);
            Assert.Equal(User, entity.CreatedBy);
            Assert.Equal(User, entity.LastSavedBy);
            Assert.InRange(entity.CreatedDate, before, DateTime.UtcNow);
            Assert.InRange(entity.LastSavedDate, before, DateTime.UtcNow);
            Assert.Null(repository.Get(table, "c"));
        }
    }
}
