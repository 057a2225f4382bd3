/*
 * Unit tests that run without a DynamoDB endpoint. They cover the CreateAttributeValue
 * conversions, number formatting under a culture that uses a comma decimal mark, the mapper's
 * refusal of items whose system fields are missing or cannot be read, and how
 * MonthlyShardPeriodCalculator splits a date range at month starts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Amazon.DynamoDBv2.Model;
using CaldeDor.DynamoDb.Sdk.Extensions;
using CaldeDor.DynamoDb.Sdk.Shards;
using Xunit;

namespace CaldeDor.DynamoDb.Sdk.Tests
{
    public class RulesTests
    {
        [Fact]
        public void DataExtentionsConvertValuesAndCollections()
        {
            var guid = Guid.NewGuid();
            Assert.Equal("42", 42.CreateAttributeValue().N);
            Assert.Equal("text", "text".CreateAttributeValue().S);
            Assert.Equal(guid.ToString(), guid.CreateAttributeValue().S);
            // Booleans are stored as the string "True" or "False", not as a number.
            Assert.Equal("True", true.CreateAttributeValue().S);
            // Duplicates are dropped and first-seen order kept: [3, 1, 3] becomes the number set
            // ["3", "1"].
            Assert.Equal(new List<string> { "3", "1" }, new[] { 3, 1, 3 }.CreateAttributeValue().NS);
            // Empty and null strings are dropped along with duplicates, leaving ["b", "a"].
            Assert.Equal(new List<string> { "b", "a" }, new List<string> { "b", "", null, "a", "b" }.CreateAttributeValue().SS);
            // When filtering leaves nothing, the value falls back to the string "[]" instead of a
            // string set.
            Assert.Equal("[]", new List<string> { "" }.CreateAttributeValue().S);
            // Each inner array becomes one quoted, sorted string: [2, 1] turns into ["1","2"].
            Assert.Equal(new List<string> { "[\"1\",\"2\"]", "[\"3\"]" }, new[] { new[] { 2, 1 }, new[] { 3 } }.CreateAttributeValue().SS);
            Assert.Throws<ArgumentNullException>(() => ((object)null).CreateAttributeValue());
            Assert.Throws<ArgumentException>(() => "".CreateAttributeValue());
        }

        [Fact]
        public void NumbersAreWrittenInvariantUnderACommaCulture()
        {
            var culture = CultureInfo.CurrentCulture;
            // de-DE writes 1.5 as "1,5", so this checks that number attributes ignore the current
            // culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(("1.5", "2.25"), (1.5.CreateAttributeValue().N, 2.25m.CreateAttributeValue().N));
            }
            finally
            {
                // Restored in finally so that a failed assert does not leave the comma culture on
                // the thread for later tests.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void MapperRefusesMissingOrUnreadableSystemFields()
        {
            var item = new TestEntityMapper().Map(new TestEntity { Name = "a", Date = DateTime.UtcNow, ID = Guid.NewGuid() });
            // Readable dates are copied from "date" so that the first refusal is about
            // 'createdBy'.
            item["createdDate"] = item["lastSavedDate"] = item["date"];

            var missing = Assert.Throws<InvalidOperationException>(() => new TestEntityMapper().Map(item));
            // Guid strings copied from "id" make the user fields readable, so the next refusal is
            // about the text in lastSavedDate.
            item["createdBy"] = item["lastSavedBy"] = item["id"];
            item["lastSavedDate"] = new AttributeValue { S = "not a date" };
            var unreadable = Assert.Throws<InvalidOperationException>(() => new TestEntityMapper().Map(item));

            Assert.Contains("'createdBy'", missing.Message);
            Assert.Contains("'lastSavedDate'", unreadable.Message);
        }

        [Fact]
        public void MonthlyShardPeriodsAreCutAtMonthStarts()
        {
            var periods = new MonthlyShardPeriodCalculator().GetRanges(new DateTime(2026, 1, 15), new DateTime(2026, 3, 10));

            // Each period but the last ends 10 ticks (one microsecond) before the next month
            // starts, and the last ends 10 ticks before the given end, so the end bound is left
            // out.
            Assert.Equal(
                new[] { (new DateTime(2026, 1, 15), new DateTime(2026, 2, 1).AddTicks(-10)), (new DateTime(2026, 2, 1), new DateTime(2026, 3, 1).AddTicks(-10)), (new DateTime(2026, 3, 1), new DateTime(2026, 3, 10).AddTicks(-10)) },
                periods.ConvertAll(p => (p.From, p.To)));
        }
    }
}
