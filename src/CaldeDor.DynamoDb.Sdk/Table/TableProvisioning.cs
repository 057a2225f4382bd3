/*
 * Holds a read and write capacity-unit pair for provisioned throughput. The constructor rejects
 * values of zero or less with ArgumentOutOfRangeException, and the private setters are assigned
 * only there, so an instance always holds positive numbers.
 */
using System;

namespace CaldeDor.DynamoDb.Sdk.Table
{
    public class TableProvisioning
    {
        public TableProvisioning(long readCapacity, long writeCapacity)
        {
            // Each value is checked separately, so the exception names the argument that failed.
            if (readCapacity <= 0)
            {
                throw new ArgumentOutOfRangeException("readCapacity", readCapacity, "Value should be greater than 0");
            }

            if (writeCapacity <= 0)
            {
                throw new ArgumentOutOfRangeException("writeCapacity", writeCapacity, "Value should be greater than 0");
            }

            ReadCapacity = readCapacity;
            WriteCapacity = writeCapacity;
        }

        public long ReadCapacity { get; private set; }

        public long WriteCapacity { get; private set; }
    }
}
