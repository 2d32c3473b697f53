/*
 * Gives the app's local storage a typed API over one shared async SQLite connection, plus a
 * synchronous lookup on a connection of its own. Every async method first awaits Db<T>, which
 * creates the table for T and for every type reachable through its relationship properties. It
 * then runs the read or write, using the SQLite-Net Extensions methods when children are involved.
 * Table creation is started once per type and reused through a cached Task. The transaction
 * methods act directly on the connection underneath the async one.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.SQLite;
using SQLite;
using SQLiteNetExtensions.Attributes;
using SQLiteNetExtensionsAsync.Extensions;

namespace Obbezo.WM.SQLite
{
    /// <summary>
    /// The older name of the local repository, still resolved by the Android head.
    /// </summary>
    public interface IWHM_Repository : IAsyncLocalRepository
    {
    }

    /// <summary>
    /// The local repository on the device's SQLite database. A table (with the tables of its
    /// related rows) is created the first time its type is used.
    /// </summary>
    public class WHM_SQLLiteRepository : IWHM_Repository
    {
        readonly ISQLite SQLite;
        readonly SQLiteAsyncConnection Connection;
        /// <summary>
        /// Maps each entity type to its table creation task; later calls await the finished task
        /// and return at once.
        /// </summary>
        readonly ConcurrentDictionary<Type, Task> Tables = new ConcurrentDictionary<Type, Task>();

        /// <summary>
        /// On the platform's database (DependencyService ISQLite).
        /// </summary>
        public WHM_SQLLiteRepository() : this(Xamarin.Forms.DependencyService.Get<ISQLite>())
        {
        }

        public WHM_SQLLiteRepository(ISQLite sqlite)
        {
            SQLite = sqlite;
            Connection = sqlite.GetAsyncConnection();
        }

        async Task<SQLiteAsyncConnection> Db<T>()
        {
            await Table(typeof(T)).ConfigureAwait(false);
            return Connection;
        }

        /// <summary>
        /// ConcurrentDictionary may run the factory more than once for concurrent first calls, but
        /// it keeps a single task. A task that failed stays cached, so later calls for that type
        /// see the same exception.
        /// </summary>
        Task Table(Type type) => Tables.GetOrAdd(type, t => Task.WhenAll(Related(t, new HashSet<Type>()).Select(r => Connection.CreateTableAsync(r))));

        /// <summary>
        /// The type with the types of its relationship properties, and theirs in turn.
        /// </summary>
        static HashSet<Type> Related(Type type, HashSet<Type> types)
        {
            // Add returns false for a type already visited, which stops the recursion on cyclic
            // relationships. Array properties contribute their element type and generic ones their
            // first type argument, so a List<Line> property adds Line.
            if (types.Add(type))
                foreach (var p in type.GetProperties().Where(p => p.GetCustomAttribute<RelationshipAttribute>() != null))
                    Related(p.PropertyType.IsArray ? p.PropertyType.GetElementType() : p.PropertyType.IsGenericType ? p.PropertyType.GetGenericArguments()[0] : p.PropertyType, types);
            return types;
        }

        public async Task PopulateChildren<T>(T obj)
        {
            var db = await Db<T>().ConfigureAwait(false);
            await db.GetChildrenAsync(obj).ConfigureAwait(false);
        }

        public async Task<int> QueryCount<T>(Expression<Func<T, bool>> filter = null) where T : class, new()
        {
            // A null filter counts every row in the table.
            var table = (await Db<T>().ConfigureAwait(false)).Table<T>();
            return await (filter == null ? table : table.Where(filter)).CountAsync().ConfigureAwait(false);
        }

        public async Task<List<T>> QueryList<T>(Expression<Func<T, bool>> filter = null, bool populateChildren = false) where T : class, new()
        {
            var db = await Db<T>().ConfigureAwait(false);
            // With children, the filter (possibly null) goes to GetAllWithChildrenAsync, which
            // also loads each row's relationship properties.
            if (populateChildren)
                return await db.GetAllWithChildrenAsync(filter).ConfigureAwait(false);
            return await (filter == null ? db.Table<T>() : db.Table<T>().Where(filter)).ToListAsync().ConfigureAwait(false);
        }

        public T SingleOrDefaultSync<T>(Expression<Func<T, bool>> predicate) where T : class, new()
        {
            // Uses a separate synchronous connection that is disposed after the lookup, and
            // creates only T's table, not those of related types.
            using (var db = SQLite.GetConnection())
            {
                db.CreateTable<T>();
                return db.Table<T>().Where(predicate).FirstOrDefault();
            }
        }

        /// <summary>
        /// The first matching row, or null; callers also use it to ask whether any row matches.
        /// </summary>
        public async Task<T> SingleOrDefault<T>(Expression<Func<T, bool>> predicate, bool populateChildren = false) where T : class, new()
        {
            var db = await Db<T>().ConfigureAwait(false);
            var entity = await db.Table<T>().Where(predicate).FirstOrDefaultAsync().ConfigureAwait(false);
            // Children are loaded only when a row was found; PopulateChildren awaits Db<T> again,
            // which returns at once from the cached task.
            if (entity != null && populateChildren)
                await PopulateChildren(entity).ConfigureAwait(false);
            return entity;
        }

        public async Task Insert<T>(T entity, bool withChildren = true) where T : class, new()
        {
            var db = await Db<T>().ConfigureAwait(false);
            if (withChildren)
                await db.InsertWithChildrenAsync(entity).ConfigureAwait(false);
            else
                await db.InsertAsync(entity).ConfigureAwait(false);
        }

        public async Task InsertAll<T>(IEnumerable<T> entities, bool withChildren = true) where T : class, new()
        {
            var db = await Db<T>().ConfigureAwait(false);
            if (withChildren)
                await db.InsertAllWithChildrenAsync(entities).ConfigureAwait(false);
            else
                await db.InsertAllAsync(entities).ConfigureAwait(false);
        }

        public async Task Update<T>(T entity, bool withChildren = true) where T : class, new()
        {
            var db = await Db<T>().ConfigureAwait(false);
            if (withChildren)
                await db.UpdateWithChildrenAsync(entity).ConfigureAwait(false);
            else
                await db.UpdateAsync(entity).ConfigureAwait(false);
        }

        public async Task<int> DeleteByID<T>(T entity) where T : class, new()
        {
            var db = await Db<T>().ConfigureAwait(false);
            return await db.DeleteAsync(entity).ConfigureAwait(false);
        }

        /// <summary>
        /// The first match is changed and updated; with no match a new record is made, changed and
        /// inserted.
        /// </summary>
        public async Task<T> CreateUpdateRecord<T>(Expression<Func<T, bool>> searchFunction, Action<T> createUpdateFunction, bool withChildren = true) where T : class, new()
        {
            // The search and the insert or update that follows are separate calls, with no
            // transaction of their own.
            var entity = await SingleOrDefault(searchFunction).ConfigureAwait(false);
            if (entity == null)
            {
                entity = new T();
                // The new record is not given the search values automatically;
                // createUpdateFunction must set them, or the same search will not find it next
                // time.
                createUpdateFunction(entity);
                await Insert(entity, withChildren).ConfigureAwait(false);
            }
            else
            {
                createUpdateFunction(entity);
                await Update(entity, withChildren).ConfigureAwait(false);
            }
            return entity;
        }

        public async Task ClearTable<T>() where T : class, new()
        {
            var db = await Db<T>().ConfigureAwait(false);
            // Removes the rows but keeps the table, so its cached creation task stays valid.
            await db.DeleteAllAsync<T>().ConfigureAwait(false);
        }

        public void BeginTransaction()
        {
            var db = Connection.GetConnection();
            // The lock is held only while the begin statement runs, not for the whole transaction.
            // Work sent through the async connection afterwards uses this same underlying
            // connection until commit or rollback.
            using (db.Lock())
                db.BeginTransaction();
        }

        public void CommitTransaction()
        {
            var db = Connection.GetConnection();
            using (db.Lock())
                db.Commit();
        }

        public void CancelTransaction()
        {
            var db = Connection.GetConnection();
            using (db.Lock())
                db.Rollback();
        }
    }
}
