/*
 * Serves the app's local-repository interface from one list shared by all row types. Reads pick
 * rows of the requested type and apply the compiled predicate. Inserts and table clears change the
 * list, and the other writes throw NotSupportedException, so code under test must not reach them.
 */
using System.Linq.Expressions;
using Obbezo.WM.Models.Interfaces;

namespace ObbezoWM.Tests;

/// <summary>
/// Local storage for the tests: rows kept in a list and queried with the predicates the app passes.
/// </summary>
public class InMemoryRepository : IAsyncLocalRepository
{
    readonly List<object> rows = new();

    public InMemoryRepository(params object[] items) => rows.AddRange(items);

    /// <summary>
    /// A null filter matches every row; OfType also picks rows whose type derives from T.
    /// </summary>
    IEnumerable<T> Rows<T>(Expression<Func<T, bool>> filter) => rows.OfType<T>().Where(filter == null ? _ => true : filter.Compile());

    /// <summary>
    /// populateChildren is ignored, so rows come back exactly as they were inserted.
    /// </summary>
    public Task<List<T>> QueryList<T>(Expression<Func<T, bool>> filter = null, bool populateChildren = false) where T : class, new() => Task.FromResult(Rows(filter).ToList());
    /// <summary>
    /// Two matching rows make SingleOrDefault throw, as LINQ does, rather than return one of them.
    /// </summary>
    public Task<T> SingleOrDefault<T>(Expression<Func<T, bool>> predicate, bool populateChildren = false) where T : class, new() => Task.FromResult(Rows(predicate).SingleOrDefault());
    public T SingleOrDefaultSync<T>(Expression<Func<T, bool>> predicate) where T : class, new() => Rows(predicate).SingleOrDefault();
    public Task<int> QueryCount<T>(Expression<Func<T, bool>> filter = null) where T : class, new() => Task.FromResult(Rows(filter).Count());
    public Task Insert<T>(T entity, bool withChildren = true) where T : class, new() { rows.Add(entity); return Task.CompletedTask; }
    public Task InsertAll<T>(IEnumerable<T> entities, bool withChildren = true) where T : class, new() { rows.AddRange(entities); return Task.CompletedTask; }
    public Task PopulateChildren<T>(T obj) => Task.CompletedTask;
    public Task Update<T>(T entity, bool withChildren = true) where T : class, new() => throw new NotSupportedException();
    public Task<int> DeleteByID<T>(T entity) where T : class, new() => throw new NotSupportedException();
    public Task<T> CreateUpdateRecord<T>(Expression<Func<T, bool>> searchFunction, Action<T> createUpdateFunction, bool withChildren = true) where T : class, new() => throw new NotSupportedException();
    public Task ClearTable<T>() where T : class, new() { rows.RemoveAll(r => r is T); return Task.CompletedTask; }
    /// <summary>
    /// Transactions do nothing, so a cancel does not undo earlier inserts.
    /// </summary>
    public void BeginTransaction() { }
    public void CommitTransaction() { }
    public void CancelTransaction() { }
}
