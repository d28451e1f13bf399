/*
 * Declares the generic Entity Framework Core repository contract for IEntity types. It offers
 * fluent switches that return a repository, single and bulk writes, and list and paged reads.
 * Those reads combine an expression predicate, string filter and sort texts, FilterDescriptor and
 * OrderDescriptor lists and include paths, with optional projection to TResult. It also declares
 * explicit SaveChanges, interpolated raw queries, a transaction wrapper and counts.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Lorvevia.Core.Entities;
using Lorvevia.Core.Entities.Concrete;
using Lorvevia.Core.Entities.Dtos;
using Lorvevia.Core.Utilities.Results;

namespace Lorvevia.Core.DataAccess;

public interface IEntityRepository<T>
    where T : class, IEntity
{
    /// <summary>
    /// Both return an IEntityRepository&lt;T&gt;, so they can be chained ahead of a query call, as
    /// in repo.EnableNoTracking().GetListAsync().
    /// </summary>
    IEntityRepository<T> DisableTranslation();

    IEntityRepository<T> EnableNoTracking();

    T Add(T entity);

    void AddRange(T[] entities);
    
    Task BulkInsertAsync(IEnumerable<T> entities);
    
    void BulkInsert(IEnumerable<T> entities);

    T Update(T entity);

    void Delete(T entity);

    /// <summary>
    /// Every filter input is optional and defaults to null, and includeEntities is a params array.
    /// A call may therefore pass just the selector, followed by any number of include expressions.
    /// </summary>
    IEnumerable<TResult> GetListWithProjection<TResult>(
        Expression<Func<T, TResult>> selector,
        Expression<Func<T, bool>> expression = null,
        string linqFilterString = null,
        string linqSortString = null,
        List<FilterDescriptor> filters = null,
        List<OrderDescriptor> sorts = null,
        params Expression<Func<T, object>>[] includeEntities
    );

    IEnumerable<T> GetList(
        Expression<Func<T, bool>> expression = null,
        string linqFilterString = null,
        string linqSortString = null,
        List<FilterDescriptor> filters = null,
        List<OrderDescriptor> sorts = null,
        params Expression<Func<T, object>>[] includeEntities
    );

    Task<IEnumerable<TResult>> GetListWithProjectionAsync<TResult>(
        Expression<Func<T, TResult>> selector,
        Expression<Func<T, bool>> expression = null,
        string linqFilterString = null,
        string linqSortString = null,
        List<FilterDescriptor> filters = null,
        List<OrderDescriptor> sorts = null,
        params Expression<Func<T, object>>[] includeEntities
    );

    Task<IEnumerable<T>> GetListAsync(
        Expression<Func<T, bool>> expression = null,
        string linqFilterString = null,
        string linqSortString = null,
        List<FilterDescriptor> filters = null,
        List<OrderDescriptor> sorts = null,
        params Expression<Func<T, object>>[] includeEntities
    );

    /// <summary>
    /// This paging form takes its paging input as a PaginationRequest, with only a predicate and
    /// includes beside it. The next form takes page and size as ints, alongside every filter option
    /// that GetList has.
    /// </summary>
    Task<PagingResult<T>> GetListForPagingAsync(
        PaginationRequest paginationRequest,
        Expression<Func<T, bool>> expression = null,
        params Expression<Func<T, object>>[] includeEntities
    );

    Task<PagingResult<T>> GetListForPagingAsync(
        int page,
        int size,
        Expression<Func<T, bool>> expression = null,
        string linqFilterString = null,
        string linqSortString = null,
        List<FilterDescriptor> filters = null,
        List<OrderDescriptor> sorts = null,
        params Expression<Func<T, object>>[] includeEntities
    );

    Task<PagingResult<TResult>> GetListForPagingWithProjectionAsync<TResult>(
        int page,
        int size,
        Expression<Func<T, TResult>> selector,
        Expression<Func<T, bool>> expression = null,
        string linqFilterString = null,
        string linqSortString = null,
        List<FilterDescriptor> filters = null,
        List<OrderDescriptor> sorts = null,
        params Expression<Func<T, object>>[] includeEntities
    );

    Task<PagingResult<TResult>> GetListForPagingWithProjectionAsync<TResult>(
        PaginationRequest paginationRequest,
        Expression<Func<T, TResult>> selector,
        Expression<Func<T, bool>> expression = null,
        params Expression<Func<T, object>>[] includeEntities
    );

    T Get(Expression<Func<T, bool>> expression, params Expression<Func<T, object>>[] includeEntities);

    Task<T> GetAsync(Expression<Func<T, bool>> expression, params Expression<Func<T, object>>[] includeEntities);

    int SaveChanges();

    Task<int> SaveChangesAsync();

    IQueryable<T> Query();

    /// <summary>
    /// FormattableString keeps the interpolated arguments apart from the format text, so an
    /// implementation can bind them as parameters instead of splicing them into the query.
    /// </summary>
    Task<int> Execute(FormattableString interpolatedQueryString);

    /// <summary>
    /// Generic over the action's result; the success and exception callbacks are optional and
    /// default to null.
    /// </summary>
    TResult InTransaction<TResult>(
        Func<TResult> action,
        Action successAction = null,
        Action<Exception> exceptionAction = null
    );

    Task<int> GetCountAsync(Expression<Func<T, bool>> expression = null);

    int GetCount(Expression<Func<T, bool>> expression = null);
}
