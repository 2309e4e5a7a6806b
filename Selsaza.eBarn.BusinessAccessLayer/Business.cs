/*
 * Gives business classes a shared set of overridable operations over an entity T and its key TKey;
 * each base version throws NotImplementedException, so a subclass must override every operation
 * its callers use.
 */
using System;
using Selsaza.eBarn.BusinessObject;

namespace Selsaza.eBarn.BusinessAccessLayer
{
    public abstract class Business<T, TKey>
    {
        public virtual Result<T> New()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Insert, Update and Delete return a result typed by the key rather than by the entity.
        /// </summary>
        public virtual Result<TKey> Insert(T data)
        {
            throw new NotImplementedException();
        }

        public virtual Result<TKey> Update(T data)
        {
            throw new NotImplementedException();
        }

        public virtual CollectionResult<T> SelectAll()
        {
            throw new NotImplementedException();
        }

        public virtual Result<T> SelectBy(TKey key)
        {
            throw new NotImplementedException();
        }

        public virtual Result<TKey> Delete(TKey key)
        {
            throw new NotImplementedException();
        }
    }
}
