/*
 * Adds public setters for the audit fields inherited from EntityBase, which
 * AbstractDdbObjectMapper calls to restore the creation and last-save dates and user ids read from
 * a stored item.
 */
using System;
using CaldeDor.Repositories;
using System.Diagnostics.CodeAnalysis;

namespace CaldeDor.DynamoDb.Sdk.Entities
{
    [ExcludeFromCodeCoverage]
    public class DdbEntityBase : EntityBase
    {
        public void SetCreatedDate(DateTime createdDate)
        {
            CreatedDate = createdDate;
        }

        public void SetCreatedBy(Guid createdBy)
        {
            CreatedBy = createdBy;
        }

        public void SetLastSavedDate(DateTime lastSavedDate)
        {
            LastSavedDate = lastSavedDate;
        }

        public void SetLastSavedBy(Guid lastSavedBy)
        {
            LastSavedBy = lastSavedBy;
        }
    }
}
