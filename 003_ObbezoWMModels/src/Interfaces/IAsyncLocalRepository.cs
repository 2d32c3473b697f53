/*
 * Generic async data-access contract for locally stored entities. It covers expression-based
 * queries and counts, insert, update, delete by ID, create-or-update and table clearing, with
 * optional handling of child objects. Transactions are controlled explicitly through separate
 * begin, commit and cancel calls. Every generic method except PopulateChildren requires a
 * reference type with a parameterless constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Obbezo.WM.Models.Interfaces
{
    public interface IAsyncLocalRepository
    {
        Task PopulateChildren<T>(T obj);
        /// <summary>
        /// A null filter is the default for both counting and listing.
        /// </summary>
        Task<int> QueryCount<T>(Expression<Func<T, bool>> filter = null) where T : class, new();
        Task<List<T>> QueryList<T>(Expression<Func<T, bool>> filter = null, bool populateChildren = false) where T : class, new();
        /// <summary>
        /// The only synchronous query; the other lookups return tasks.
        /// </summary>
        T SingleOrDefaultSync<T>(Expression<Func<T, bool>> predicate) where T : class, new();
        Task<T> SingleOrDefault<T>(Expression<Func<T, bool>> predicate, bool populateChildren = false) where T : class, new();
        Task Insert<T>(T entity, bool withChildren = true) where T : class, new();
        Task InsertAll<T>(IEnumerable<T> entities, bool withChildren = true) where T : class, new();
        Task Update<T>(T entity, bool withChildren = true) where T : class, new();
        Task<int> DeleteByID<T>(T entity) where T : class, new();
        /// <summary>
        /// Pairs a lookup by searchFunction with an Action that sets fields on the entity and
        /// returns the entity. withChildren defaults to true, as on Insert and Update.
        /// </summary>
        Task<T> CreateUpdateRecord<T>(Expression<Func<T, bool>> searchFunction, Action<T> createUpdateFunction, bool withChildren = true) where T : class, new();
        Task ClearTable<T>() where T : class, new();
        /// <summary>
        /// Begin, commit and cancel are synchronous void methods, unlike the task-returning data
        /// methods.
        /// </summary>
        void BeginTransaction();
        void CommitTransaction();
        void CancelTransaction();
    }
}
