/*
 * Defines the attribute names used for the audit and soft-delete fields that the request factory
 * stamps onto every saved or deleted item.
 */
using System;
using System.Diagnostics.CodeAnalysis;
namespace CaldeDor.DynamoDb.Sdk.Entities
{
    [ExcludeFromCodeCoverage]
    public class SystemFields
    {
        public const String Id = "id";
        public const String IsDeleted = "isDeleted";
        public const String CreatedDate = "createdDate";
        public const String CreatedBy = "createdBy";
        public const String LastSavedDate = "lastSavedDate";
        public const String LastSavedBy = "lastSavedBy";
    }
}
