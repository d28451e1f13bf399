using System.Linq.Expressions;
using Lorvevia.Core.Entities;

namespace Lorvevia.Core.DataAccess.Cassandra;

/// <summary>
/// Repository contract for Cassandra. Unlike the document repository, entries are looked up by a
/// long id.
/// </summary>
public interface ICassRepository<T> where T : class, IEntity
{
    /// <summary>
    /// Synchronously add entries.
    /// </summary>
    void Add(T entity);

    /// <summary>
    /// Dynamic selecting.
    /// </summary>
    IQueryable<T> GetList(Expression<Func<T, bool>> predicate = null);

    Task UpdateAsync(T record);

    /// <summary>
    /// update entry
    /// </summary>
    void Update(T record);

    Task DeleteAsync(T record);

    /// <summary>
    /// remove entry
    /// </summary>
    void Delete(T record);

    /// <summary>
    /// getting entry by key
    /// </summary>
    T GetById(long id);

    /// <summary>
    /// asynchronous adding entry.
    /// </summary>
    Task AddAsync(T entity);

    Task<IQueryable<T>> GetListAsync(Expression<Func<T, bool>> predicate = null);

    Task<T> GetByIdAsync(long id);

    /// <summary>
    /// GetAsync requires a predicate, while the list, Any and count methods let callers omit it.
    /// </summary>
    Task<T> GetAsync(Expression<Func<T, bool>> predicate);

    bool Any(Expression<Func<T, bool>> predicate = null);

    Task<bool> AnyAsync(Expression<Func<T, bool>> predicate = null);

    /// <summary>
    /// GetCount with predicate expression.
    /// </summary>
    long GetCount(Expression<Func<T, bool>> predicate = null);

    Task<long> GetCountAsync(Expression<Func<T, bool>> predicate = null);
}
