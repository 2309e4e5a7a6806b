/*
 * Base for per-entity data access classes keyed by TKey. Every CRUD member throws
 * NotImplementedException until a subclass overrides it, so callers can use only the operations
 * their subclass supplies.
 */
using Selsaza.eBarn.BusinessObject;
using System;

namespace Selsaza.eBarn.DataAccessLayer
{
    public abstract class DataAccess<T, TKey>
    {
        public virtual Result<T> SelectBy(TKey key)
        {
            throw new NotImplementedException();
        }

        public virtual PagedCollectionResult<T> SelectAll()
        {
            throw new NotImplementedException();
        }

        public virtual CollectionResult<T> Search(string searchCriteria)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Insert, Update and Delete report a key-typed result, while the select and search members
        /// return the entity type.
        /// </summary>
        public virtual Result<TKey> Insert(T data)
        {
            throw new NotImplementedException();
        }

        public virtual Result<TKey> Update(T data)
        {
            throw new NotImplementedException();
        }

        public virtual Result<TKey> Delete(TKey key)
        {
            throw new NotImplementedException();
        }
    }
}
