/*
 * Bit flags recording which key parts an index has; both combine to 3.
 */
using System;

namespace CaldeDor.DynamoDb.Sdk.Table
{
    [Flags]
    public enum IndexType
    {
        Unspecified = 0,

        Hash = 1,

        Range = 2
    }
}
