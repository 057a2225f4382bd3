/*
 * Routes calls to an IDynamoDbRepositoryApi across tables, resolving each table name from a key of
 * type TKey through the abstract TableName. Reads and deletes take that key from the caller, while
 * Put and Update obtain it from the entity itself via ExtractValues, so a subclass must keep both
 * methods consistent for an entity to be found where it was written.
 */
using System;
using System.Collections.Generic;
using CaldeDor.DynamoDb.Sdk.Conditions;
using CaldeDor.DynamoDb.Sdk.Entities;
using CaldeDor.Repositories;

namespace CaldeDor.DynamoDb.Sdk.Repository
{
    public abstract class TableKeyShardedRepositoryApi<T, TKey> where T : EntityBase
    {
        private readonly IDynamoDbRepositoryApi<T> _repositoryApi;

        protected TableKeyShardedRepositoryApi(IDynamoDbRepositoryApi<T> repositoryApi)
        {
            _repositoryApi = repositoryApi;
        }

        public IList<T> GetAll(TKey tableKey)
        {
            return _repositoryApi.GetAll(TableName(tableKey));
        }

        public T Get<THash>(TKey tableKey, THash hashKey)
        {
            return _repositoryApi.Get(TableName(tableKey), hashKey);
        }

        public T Get<THash, TRange>(TKey tableKey, THash hashKey, TRange rangeKey)
        {
            return _repositoryApi.Get(TableName(tableKey), hashKey, rangeKey);
        }

        /// <summary>
        /// The entity alone determines its table, so callers cannot direct a write to a different
        /// table.
        /// </summary>
        public void Put(T entity, Guid createdBy)
        {
            TKey tableKey;
            ExtractValues(entity, out tableKey);

            _repositoryApi.Put(TableName(tableKey), entity, createdBy);
        }

        /// <summary>
        /// Incremental keys and conditions pass through unchanged to the underlying repository.
        /// </summary>
        public void Update(T entity, Guid updatedBy, IList<string> keysForIncrementalUpdate, IList<DdbAttributeCondition> conditions)
        {
            TKey tableKey;
            ExtractValues(entity, out tableKey);

            _repositoryApi.Update(TableName(tableKey), entity, updatedBy, keysForIncrementalUpdate, conditions);
        }

        public void Delete<THash>(TKey tableKey, THash hashKey, Guid deletedBy)
        {
            _repositoryApi.Delete(TableName(tableKey), hashKey, deletedBy);
        }

        public void Delete<THash, TRange>(TKey tableKey, THash hashKey, TRange rangeKey, Guid deletedBy)
        {
            _repositoryApi.Delete(TableName(tableKey), hashKey, rangeKey, deletedBy);
        }

        public IList<T> GetRange<THash>(TKey tableKey, THash hashKey, string indexName = null)
        {
            return _repositoryApi.GetRange(TableName(tableKey), hashKey, indexName);
        }

        public IList<T> GetRange<THash, TRange>(TKey tableKey, THash hashKey, TRange rangeFrom, TRange rangeTo, string indexName = null)
        {
            return _repositoryApi.GetRange(TableName(tableKey), hashKey, rangeFrom, rangeTo, indexName);
        }

        /// <summary>
        /// Maps a key to the table name passed to every delegated call.
        /// </summary>
        protected abstract string TableName(TKey tableKey);
        /// <summary>
        /// Reads from the entity the key that selects its table for writes.
        /// </summary>
        protected abstract void ExtractValues(T entity, out TKey tableKey);
    }
}
