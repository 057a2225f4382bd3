/*
 * Holds a table's name, throughput setting, size, item count and key indexes, set only through its
 * constructors. The shorter constructor sets size and item count to zero, for tables being defined
 * rather than read back. DynamoDbTableManager builds these from DescribeTable responses and reads
 * them to build CreateTable requests. TableProvisioning may be null, which the manager produces
 * for pay-per-request tables.
 */
using System.Collections.Generic;
using System.Linq;

namespace CaldeDor.DynamoDb.Sdk.Table
{
    public class DynamoDbTableDescription
    {
        public DynamoDbTableDescription(
            string name,
            TableProvisioning tableProvisioning,
            TableIndex primaryIndex,
            IEnumerable<TableIndex> localIndexes = null,
            IEnumerable<TableIndex> globalIndexes = null)
            : this(name, tableProvisioning, 0, 0, primaryIndex, localIndexes, globalIndexes)
        {
        }

        public DynamoDbTableDescription(
            string name,
            TableProvisioning tableProvisioning,
            long tableSize,
            long itemsQty,
            TableIndex primaryIndex,
            IEnumerable<TableIndex> localIndexes = null,
            IEnumerable<TableIndex> globalIndexes = null)
        {
            Name = name;
            TableProvisioning = tableProvisioning;
            TableSize = tableSize;
            ItemsQty = itemsQty;
            PrimaryIndex = primaryIndex;

            // A null sequence becomes an empty list. ToList copies the items, so later changes to
            // the caller's sequence do not reach this object.
            LocalIndexes = (localIndexes ?? Enumerable.Empty<TableIndex>()).ToList();
            GlobalIndexes = (globalIndexes ?? Enumerable.Empty<TableIndex>()).ToList();

            // Indexes is computed once here, so later edits to LocalIndexes or GlobalIndexes are
            // not reflected. TableIndex does not override equality, so Union drops only the same
            // instance passed twice, and a null primaryIndex ends up as a null entry.
            Indexes = LocalIndexes
                .Union(GlobalIndexes)
                .Union(new[] { PrimaryIndex })
                .ToList();
        }

        public string Name { get; private set; }
        public TableProvisioning TableProvisioning { get; private set; }
        public long TableSize { get; private set; }
        public long ItemsQty { get; private set; }
        public TableIndex PrimaryIndex { get; private set; }
        public List<TableIndex> LocalIndexes { get; private set; }
        public List<TableIndex> GlobalIndexes { get; private set; }
        public List<TableIndex> Indexes { get; private set; }
    }
}
