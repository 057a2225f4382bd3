/*
 * Describes one key schema: an optional index name plus hash and range attribute names with their
 * scalar types. The constructor derives IndexType from which parts are complete, and all fields
 * are readonly, so an instance never changes after construction. DynamoDbTableManager reads
 * IndexType to decide which key schema elements and attribute definitions to emit.
 */
namespace CaldeDor.DynamoDb.Sdk.Table
{
    using Amazon.DynamoDBv2;

    public class TableIndex
    {
        private readonly string _indexName;
        private readonly string _hashAttributeName;
        private readonly ScalarAttributeType _hashAttributeType;
        private readonly string _rangeAttributeName;
        private readonly ScalarAttributeType _rangeAttributeType;
        /// <summary>
        /// Starts as Unspecified (0) and gains Hash and Range flags as the constructor accepts each
        /// part.
        /// </summary>
        private readonly IndexType _indexType;

        /// <summary>
        /// Passes the source's values back through the main constructor, so the same validation
        /// yields the same IndexType.
        /// </summary>
        public TableIndex(TableIndex index)
            : this(index.IndexName, index.HashAttributeName, index.HashAttributeType, index.RangeAttributeName, index.RangeAttributeType)
        {
            
        }

        public TableIndex(
            string hashAttributeName,
            ScalarAttributeType hashAttributeType,
            string rangeAttributeName,
            ScalarAttributeType rangeAttributeType)
            : this(null, hashAttributeName, hashAttributeType, rangeAttributeName, rangeAttributeType)
        {
        }

        public TableIndex(
            string indexName,
            string hashAttributeName,
            ScalarAttributeType hashAttributeType,
            string rangeAttributeName,
            ScalarAttributeType rangeAttributeType)
        {
            // Blank names are stored as null, so "" and "  " both read back as null, the same
            // value the manager uses for a table's primary key.
            _indexName = string.IsNullOrWhiteSpace(indexName) ? null : indexName;

            // A part is kept only when both its name and its type are present. For example, ("Id",
            // S, "", N) yields IndexType Hash, with RangeAttributeName and RangeAttributeType both
            // null.
            if (!string.IsNullOrWhiteSpace(hashAttributeName) && hashAttributeType != null)
            {
                _hashAttributeName = hashAttributeName;
                _hashAttributeType = hashAttributeType;
                _indexType |= IndexType.Hash;
            }

            if (!string.IsNullOrWhiteSpace(rangeAttributeName) && rangeAttributeType != null)
            {
                _rangeAttributeName = rangeAttributeName;
                _rangeAttributeType = rangeAttributeType;
                _indexType |= IndexType.Range;
            }
        }

        public IndexType IndexType
        {
            get
            {
                return _indexType;
            }
        }

        public string IndexName
        {
            get { return _indexName; }
        }

        public string HashAttributeName
        {
            get { return _hashAttributeName; }
        }

        public ScalarAttributeType HashAttributeType
        {
            get { return _hashAttributeType; }
        }

        public string RangeAttributeName
        {
            get { return _rangeAttributeName; }
        }

        public ScalarAttributeType RangeAttributeType
        {
            get { return _rangeAttributeType; }
        }
    }
}
