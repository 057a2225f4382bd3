/*
 * Integration tests of the generic repository, run against a DynamoDB endpoint reached through
 * Ddb.Client. Each test creates its own randomly named table with Ddb.CreateTable and builds a
 * repository for the same key layout, so the tests share no items. Items are written with Put
 * under a user id and read back through Get, GetAll and GetRange. The expected results pin down
 * how hash and range keys, index queries, conditional and incremental updates, and deletes behave.
 * The last test sends the same calls through MonthlyTestEntityRepository, which picks one table
 * per calendar month.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CaldeDor.DynamoDb.Sdk.Conditions;
using Xunit;

namespace CaldeDor.DynamoDb.Sdk.Tests
{
    public class RepositoryTests
    {
        /// <summary>
        /// One creator id shared by every test; the asserts expect it back as CreatedBy, and as
        /// LastSavedBy until another user updates the item.
        /// </summary>
        private static readonly Guid User = Guid.NewGuid();
        /// <summary>
        /// The extra 1234567 ticks give a sub-second part, so the equality on Jan10 after a round
        /// trip checks that stored dates keep full tick precision.
        /// </summary>
        private static readonly DateTime Jan10 = new DateTime(2026, 1, 10, 8, 30, 0, DateTimeKind.Utc).AddTicks(1234567);
        private static readonly DateTime Jan20 = new DateTime(2026, 1, 20, 8, 30, 0, DateTimeKind.Utc);
        private static readonly DateTime Feb10 = new DateTime(2026, 2, 10, 8, 30, 0, DateTimeKind.Utc);

        /// <summary>
        /// xUnit builds a new instance for each test method, so each test gets its own client.
        /// </summary>
        private readonly Amazon.DynamoDBv2.IAmazonDynamoDB _client = Ddb.Client();

        [Fact]
        public void PutThenGetByHashKeyReturnsFieldsAndSystemFields()
        {
            var table = Ddb.CreateTable(_client, Ddb.HashIndex);
            var repository = Ddb.Repository(_client, Ddb.HashIndex);
            // Taken one second early so the InRange checks on the system dates allow for clock
            // granularity between this machine and the stored value.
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
            // A hash key that was never written yields null rather than an exception.
            Assert.Null(repository.Get(table, "c"));
        }

        [Fact]
        public void GetByHashAndRangeKey()
        {
            var table = Ddb.CreateTable(_client, Ddb.HashRangeIndex);
            var repository = Ddb.Repository(_client, Ddb.HashRangeIndex);
            repository.Put(table, new TestEntity { Name = "a", Count = 1, Date = Jan10 }, User);
            // Both items share hash key "a" and differ only in the range key, so the second Put
            // adds an item instead of replacing the first.
            repository.Put(table, new TestEntity { Name = "a", Count = 2, Date = Jan20 }, User);

            var entity = repository.Get(table, "a", Jan20);

            Assert.Equal((2, Jan20, User), (entity.Count, entity.Date, entity.CreatedBy));
            Assert.NotEqual(default(DateTime), entity.CreatedDate);
            // The hash key exists but no item has this range key, which still gives null.
            Assert.Null(repository.Get(table, "a", Feb10));
        }

        [Fact]
        public void GetAllLeavesOutDeleted()
        {
            var table = Ddb.CreateTable(_client, Ddb.HashIndex);
            var repository = Ddb.Repository(_client, Ddb.HashIndex);
            foreach (var name in new[] { "a", "b", "c" })
            {
                repository.Put(table, new TestEntity { Name = name, Date = Jan10 }, User);
            }

            // After Delete, the item is absent both from GetAll and from a direct Get.
            repository.Delete(table, "b", User);

            Assert.Equal(new[] { "a", "c" }, repository.GetAll(table).Select(e => e.Name).OrderBy(n => n));
            Assert.Null(repository.Get(table, "b"));
        }

        [Fact]
        public void GetRangeByHashKeyWithinRangeAndOnIndex()
        {
            var table = Ddb.CreateTable(_client, Ddb.HashRangeIndex, new[] { Ddb.GlobalIndex });
            var repository = Ddb.Repository(_client, Ddb.HashRangeIndex, Ddb.GlobalIndex);
            repository.Put(table, new TestEntity { Name = "a", Count = 1, Date = Jan10, Note = "x" }, User);
            repository.Put(table, new TestEntity { Name = "a", Count = 2, Date = Jan20 }, User);
            repository.Put(table, new TestEntity { Name = "a", Count = 3, Date = Feb10, Note = "x" }, User);
            repository.Put(table, new TestEntity { Name = "b", Count = 4, Date = Jan10, Note = "x" }, User);

            Assert.Equal(new[] { 1, 2, 3 }, repository.GetRange(table, "a").Select(e => e.Count).OrderBy(c => c));
            // The range Jan10 up to Jan20 plus one day takes in the Jan10 and Jan20 items for "a"
            // but not Feb10, giving counts 1 and 2.
            Assert.Equal(new[] { 1, 2 }, repository.GetRange(table, "a", Jan10, Jan20.AddDays(1)).Select(e => e.Count).OrderBy(c => c));
            // The query runs on the byNote global index with "x" as its hash value, so it crosses
            // names "a" and "b"; count 2 has no note attribute and is not found.
            Assert.Equal(new[] { 1, 3, 4 }, repository.GetRange(table, "x", "byNote").Select(e => e.Count).OrderBy(c => c));
        }

        [Fact]
        public void UpdateWritesFieldsIncrementsAndKeepsConditions()
        {
            var table = Ddb.CreateTable(_client, Ddb.HashRangeIndex);
            var repository = Ddb.Repository(_client, Ddb.HashRangeIndex);
            repository.Put(table, new TestEntity { Name = "a", Count = 5, Date = Jan10 }, User);
            repository.Put(table, new TestEntity { Name = "b", Count = 5, Date = Jan10 }, User);
            var updater = Guid.NewGuid();

            // Reloads item ("a", Jan10), sets count and note, updates it as `updater` with the
            // given incremental names and optional condition, then reads the stored result back.
            TestEntity Update(int count, string note, IList<string> incremental, DdbAttributeCondition condition)
            {
                var entity = repository.Get(table, "a", Jan10);
                entity.Count = count;
                entity.Note = note;
                repository.Update(table, entity, updater, incremental, condition == null ? null : new[] { condition });
                return repository.Get(table, "a", Jan10);
            }

            var updated = Update(6, null, null, null);
            Assert.Equal((6, updater, User), (updated.Count, updated.LastSavedBy, updated.CreatedBy));
            // With "count" marked incremental, the value 2 is added to the stored 6, giving 8
            // rather than 2.
            Assert.Equal(8, Update(2, null, new[] { "count" }, null).Count);
            // The condition holds only when the new count exceeds the stored one; 4 is not greater
            // than 8, so the item keeps 8, and the call does not throw.
            Assert.Equal(8, Update(4, null, null, new GreaterThanDdbAttributeCondition("count")).Count);
            Assert.Equal(10, Update(10, null, null, new GreaterThanDdbAttributeCondition("count")).Count);
            // 20 is not less than the stored 10, so the update is skipped; the next line's 2 is
            // less and is written.
            Assert.Equal(10, Update(20, null, null, new LessThanDdbAttributeCondition("count")).Count);
            Assert.Equal(2, Update(2, null, null, new LessThanDdbAttributeCondition("count")).Count);
            Assert.Equal("first", Update(2, "first", null, new IsNullDdbAttributeCondition("note")).Note);
            // The note is no longer null after the previous update, so "second" is not written.
            Assert.Equal("first", Update(2, "second", null, new IsNullDdbAttributeCondition("note")).Note);
            // Updates only changed item "a" and created no new items; item "b" still has its
            // original count.
            Assert.Equal(new[] { "a", "b" }, repository.GetAll(table).Select(e => e.Name).OrderBy(n => n));
            Assert.Equal(5, repository.Get(table, "b", Jan10).Count);
        }

        [Fact]
        public void DeleteByHashAndRangeKey()
        {
            var table = Ddb.CreateTable(_client, Ddb.HashRangeIndex);
            var repository = Ddb.Repository(_client, Ddb.HashRangeIndex);
            repository.Put(table, new TestEntity { Name = "a", Date = Jan10 }, User);
            repository.Put(table, new TestEntity { Name = "a", Date = Jan20 }, User);

            repository.Delete(table, "a", Jan10, User);

            Assert.Null(repository.Get(table, "a", Jan10));
            Assert.Equal(new[] { Jan20 }, repository.GetAll(table).Select(e => e.Date));
            // Only the (a, Jan10) item goes; the Jan20 item under the same hash key stays visible
            // to both GetAll and GetRange.
            Assert.Equal(new[] { Jan20 }, repository.GetRange(table, "a").Select(e => e.Date));
        }

        [Fact]
        public void ShardedRepositoryUsesTableOfEachKey()
        {
            // A unique prefix keeps the two month tables of this test apart from the tables of any
            // other run.
            var prefix = "s" + Guid.NewGuid().ToString("N");
            Ddb.CreateTable(_client, Ddb.HashRangeIndex, name: prefix + "202601");
            Ddb.CreateTable(_client, Ddb.HashRangeIndex, name: prefix + "202602");
            // The wrapped repository works on any table; the sharded one derives the table name
            // from each entity's Date or from the first argument of each call.
            var sharded = new MonthlyTestEntityRepository(Ddb.Repository(_client, Ddb.HashRangeIndex), prefix);

            sharded.Put(new TestEntity { Name = "a", Count = 1, Date = Jan10 }, User);
            sharded.Put(new TestEntity { Name = "a", Count = 2, Date = Jan20 }, User);
            sharded.Put(new TestEntity { Name = "a", Count = 3, Date = Feb10 }, User);

            Assert.Equal(1, sharded.Get(Jan10, "a", Jan10).Count);
            // The Feb10 key selects the 202602 table, which holds no item with range Jan10, even
            // though the January table does.
            Assert.Null(sharded.Get(Feb10, "a", Jan10));
            Assert.Equal(new[] { 1, 2 }, sharded.GetRange(Jan10, "a").Select(e => e.Count).OrderBy(c => c));
            Assert.Equal(new[] { 3 }, sharded.GetAll(Feb10).Select(e => e.Count));

            sharded.Delete(Jan10, "a", Jan20, User);

            // Deleting the Jan20 item from the January table leaves only count 1 there.
            Assert.Equal(new[] { 1 }, sharded.GetAll(Jan10).Select(e => e.Count));
        }
    }
}
