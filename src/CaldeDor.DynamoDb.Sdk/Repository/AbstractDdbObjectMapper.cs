/*
 * Translates between entities derived from DdbEntityBase and DynamoDB item dictionaries. The five
 * system fields (id, created and last-saved dates, created and last-saved users) are handled here,
 * while subclasses map the fields specific to their entity. Reading lets the subclass create the
 * entity before the system fields are filled in, and writing lets the subclass add to a dictionary
 * that already holds the system fields. Values are encoded through DataExtentions and read back
 * from string attributes.
 */
using System.Collections.Generic;
using Amazon.DynamoDBv2.Model;
using CaldeDor.DynamoDb.Sdk.Entities;
using CaldeDor.DynamoDb.Sdk.Extensions;
using CaldeDor.Extensions;
using System;

namespace CaldeDor.DynamoDb.Sdk.Repository
{
    public abstract class AbstractDdbObjectMapper<T> : IDdbObjectMapper<T>
        where T : DdbEntityBase
    {
        protected abstract void MapSpecifiedForEntityFields(T from, Dictionary<string, AttributeValue> to);
        protected abstract T MapSpecifiedForEntityFields(IDictionary<string, AttributeValue> ddbObject);

        public T Map(IDictionary<string, AttributeValue> ddbObject)
        {
            // The subclass builds the entity first; the system fields are then set on it,
            // overwriting anything it assigned to them.
            var entity = MapSpecifiedForEntityFields(ddbObject);
            MapCommonFields(ddbObject, entity);
            return entity;
        }

        public Dictionary<string, AttributeValue> Map(T entity)
        {
            var commonData = MapCommonFields(entity);
            MapSpecifiedForEntityFields(entity, commonData);
            return commonData;
        }

        /// <summary>
        /// All five system fields are required: a missing key, a non-string attribute or unparsable
        /// text throws InvalidOperationException.
        /// </summary>
        private void MapCommonFields(IDictionary<string, AttributeValue> from, T to)
        {
            to.ID = ExtractGuid(from, SystemFields.Id);
            to.SetCreatedDate(ExtractDateTime(from, SystemFields.CreatedDate));
            to.SetLastSavedDate(ExtractDateTime(from, SystemFields.LastSavedDate));
            to.SetCreatedBy(ExtractGuid(from, SystemFields.CreatedBy));
            to.SetLastSavedBy(ExtractGuid(from, SystemFields.LastSavedBy));
        }

        private Dictionary<string, AttributeValue> MapCommonFields(T from)
        {
            // Keys are compared ignoring case, so an entity field whose name differs only in case
            // from a system field replaces it.
            var result = new Dictionary<string, AttributeValue>(StringComparer.InvariantCultureIgnoreCase);
            // Fields still at their default value, such as Guid.Empty, are left out of the item.
            if (from.ID != default(Guid)) result[SystemFields.Id] = ToAttributeValue(from.ID);
            if (from.CreatedDate != default(DateTime)) result[SystemFields.CreatedDate] = ToAttributeValue(from.CreatedDate);
            if (from.LastSavedDate != default(DateTime)) result[SystemFields.LastSavedDate] = ToAttributeValue(from.LastSavedDate);
            if (from.CreatedBy != default(Guid)) result[SystemFields.CreatedBy] = ToAttributeValue(from.CreatedBy);
            if (from.LastSavedBy != default(Guid)) result[SystemFields.LastSavedBy] = ToAttributeValue(from.LastSavedBy);

            return result;
        }

        protected virtual AttributeValue ToAttributeValue<TValue>(TValue value)
        {
            return DataExtentions.CreateAttributeValue(value);
        }

        protected string ExtractString(IDictionary<string, AttributeValue> from, string field)
        {
            // Only the S form is read, so a value stored as N fails here.
            if (from.TryGetValue(field, out var value) && value.S != null)
                return value.S;

            throw new InvalidOperationException($"Unable to get value by key '{field}'");
        }

        protected DateTime ExtractDateTime(IDictionary<string, AttributeValue> from, string field)
        {
            var value = ExtractString(from, field);

            if (DateExtensions.TryParseTimestamp(value, out var dateTime))
                return dateTime;

            throw new InvalidOperationException($"Unable to get DateTime by key '{field}'");
        }

        protected Guid ExtractGuid(IDictionary<string, AttributeValue> from, string field)
        {
            var value = ExtractString(from, field);

            if (Guid.TryParse(value, out var guid))
                return guid;

            throw new InvalidOperationException($"Unable to get Guid by key '{field}'");
        }
    }
}
