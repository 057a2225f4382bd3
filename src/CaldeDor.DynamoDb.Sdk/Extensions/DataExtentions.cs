/*
 * Converts CLR values into DynamoDB AttributeValue objects: numeric types become N, collections
 * become NS or SS sets, and anything else becomes an S string. Both entry points cast to dynamic,
 * so the overload is chosen from the runtime type and arrays, lists, other sequences and DateTime
 * reach their own overloads. ToStandardString supplies the invariant-culture text that each case
 * stores.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Amazon.DynamoDBv2.Model;
using CaldeDor.Extensions;

namespace CaldeDor.DynamoDb.Sdk.Extensions
{
    public static class DataExtentions
    {
        public static AttributeValue CreateAttributeValue(this object val)
        {
            if (val == null) throw new ArgumentNullException("val", "Cannot write null to DynamoDB");

            return CreateAttributeValueInternal((dynamic)val); // need dynamic type resolution
        }

        public static AttributeValue CreateAttributeValueInternal<T>(T val)
        {
            var standardString = ToStandardString(val);
            // Rejects values whose text is null or empty, such as an empty string.
            if (string.IsNullOrEmpty(standardString)) throw new ArgumentException("Cannot write null or empty values to DynamoDB");

            return IsNumber<T>()
                ? new AttributeValue {N = standardString}
                : new AttributeValue {S = standardString};
        }

        public static AttributeValue CreateAttributeValueInternal<T>(T[] val)
        {
            return CreateAttributeValueInternal((IEnumerable<T>)val);
        }

        public static AttributeValue CreateAttributeValueInternal<T>(List<T> val)
        {
            return CreateAttributeValueInternal((IEnumerable<T>)val);
        }

        public static AttributeValue CreateAttributeValueInternal<T>(IEnumerable<T> val)
        {
            // Duplicates and empty entries are dropped before the set is built; for example int[]
            // {3, 1, 3} yields NS ["3", "1"].
            var values = val.Select(v => ToStandardString(v)).Where(s => !string.IsNullOrEmpty(s)).Distinct().ToList();
            // DynamoDB sets cannot be empty, so an empty or all-empty sequence is stored as the
            // string "[]" instead.
            if (!values.Any()) return new AttributeValue { S = "[]" };

            return IsNumber<T>()
                ? new AttributeValue { NS = values }
                : new AttributeValue { SS = values };
        }

        /// <summary>
        /// Chooses N versus S from the static type argument's TypeCode; only the eleven TypeCodes
        /// listed below count as numbers.
        /// </summary>
        public static bool IsNumber<T>()
        {
            var type = typeof(T);
            var typeCode = Type.GetTypeCode(type);

            switch (typeCode)
            {
                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return true;
                default:
                    return false;
            }
        }

        public static string ToStandardString(object o)
        {
            // Null maps to null, which CreateAttributeValueInternal then rejects and the sequence
            // overloads filter out.
            if (o == null) return null;

            return ToStandardStringInternal((dynamic)o); // need dynamic type resolution
        }

        public static string ToStandardStringInternal<T>(T obj)
        {
            return Convert.ToString(obj, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Dates are written with the ToTimestamp extension; AbstractDdbObjectMapper reads them
        /// back with DateExtensions.TryParseTimestamp.
        /// </summary>
        public static string ToStandardStringInternal(DateTime date)
        {
            return date.ToTimestamp();
        }

        public static string ToStandardStringInternal<T>(T[] values)
        {
            return ToStandardStringInternal((IEnumerable<T>)values);
        }

        public static string ToStandardStringInternal<T>(List<T> values)
        {
            return ToStandardStringInternal((IEnumerable<T>)values);
        }

        /// <summary>
        /// Each element is converted recursively, empty results are dropped and the strings are
        /// sorted before SerializeToJson, so {9, 10} and {10, 9} give the same text, with "10"
        /// ordered before "9".
        /// </summary>
        public static string ToStandardStringInternal<T>(IEnumerable<T> values)
        {
            return values.Select(val => ToStandardString((dynamic)val))
                         .Where(s => !string.IsNullOrEmpty(s))
                         .OrderBy(x => x)
                         .SerializeToJson();
        }
    }
}
