/*
 * Provides a generic Entity Framework Core repository for any entity type and database context.
 * Reads start from the entity's DbSet and then add, in a fixed order, eager includes, Dynamic LINQ
 * filter and sort strings, descriptor-based filters and sorts, translation includes and optional
 * no-tracking. Two instance flags, set through DisableTranslation and EnableNoTracking, shape
 * every later read on the same instance. Writes only stage changes on the shared context until
 * SaveChanges, SaveChangesAsync or InTransaction persists them.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Lorvevia.Core.Entities;
using Lorvevia.Core.Entities.Concrete;
using Lorvevia.Core.Entities.Dtos;
using Lorvevia.Core.Extensions;
using Lorvevia.Core.Utilities.Results;

namespace Lorvevia.Core.DataAccess.EntityFramework;

public class EfEntityRepositoryBase<TEntity, TContext> : IEntityRepository<TEntity>
    where TEntity : class, IEntity
    where TContext : DbContext
{
    /// <summary>
    /// Shared by every method, so staged adds, updates and deletes from several calls are all
    /// written by one SaveChanges call.
    /// </summary>
    protected TContext Context { get; }
    /// <summary>
    /// Starts false and can only be switched on through EnableNoTracking; once on, it stays on for
    /// every later non-paging read on this instance.
    /// </summary>
    public bool IsNoTrackingEnabled { get; private set; }
    /// <summary>
    /// Starts true and can only be switched off through DisableTranslation; the value is passed to
    /// IncludeTranslates on every read.
    /// </summary>
    public bool IsTranslateEnabled { get; private set; } = true;

    public EfEntityRepositoryBase(TContext context)
    {
        Context = context;
    }

    /// <summary>
    /// Only stages the entity as Added; nothing reaches the database until SaveChanges. The
    /// returned instance is the one the change tracker now tracks.
    /// </summary>
    public TEntity Add(TEntity entity)
    {
        return Context.Add(entity).Entity;
    }
    public void AddRange(TEntity[] entities)
    {
        Context.AddRange(entities);
    }
    public async Task BulkInsertAsync(IEnumerable<TEntity> entities)
    {
        await Context.BulkInsertAsync(entities).ConfigureAwait(false);
    }
    public void BulkInsert(IEnumerable<TEntity> entities)
    {
        Context.BulkInsert(entities);
    }
    /// <summary>
    /// The same instance is returned after it is marked Modified on the context.
    /// </summary>
    public TEntity Update(TEntity entity)
    {
        Context.Update(entity);
        return entity;
    }
    public void Delete(TEntity entity)
    {
        Context.Remove(entity);
    }
    /// <summary>
    /// Includes are applied before the translation step and the tracking choice, and the predicate
    /// is passed to FirstOrDefault. A reference-type entity yields null when no row matches.
    /// </summary>
    public TEntity Get(Expression<Func<TEntity, bool>> expression, params Expression<Func<TEntity, object>>[] includeEntities)
    {
        var query = Context.Set<TEntity>().AsQueryable();
        if (includeEntities.Length > 0)
        {
            // AsSplitQuery is added only when there are includes.
            query = query.IncludeMultiple(includeEntities).AsSplitQuery();
        }
        query = query.IncludeTranslates(IsTranslateEnabled);
        if (IsNoTrackingEnabled)
        {
            query = query.AsNoTracking();
        }
        // When EnableNoTracking has been called, the returned entity is not tracked, so changing
        // it and calling SaveChanges writes nothing unless Update is called first.
        return query.FirstOrDefault(expression);
    }
    public async Task<TEntity> GetAsync(Expression<Func<TEntity, bool>> expression, params Expression<Func<TEntity, object>>[] includeEntities)
    {
        return await GetInternalAsync(expression, includeEntities).ConfigureAwait(false);
    }
    /// <summary>
    /// All arguments are optional, and each step runs only when its argument is non-empty. The
    /// expression predicate is added last, after sorting, as a Where on the already ordered query;
    /// with no arguments every row of the set is loaded.
    /// </summary>
    public IEnumerable<TEntity> GetList(Expression<Func<TEntity, bool>>? expression = null, string? linqFilterString = null, string? linqSortString = null, List<FilterDescriptor> filters = null, List<OrderDescriptor> sorts = null, params Expression<Func<TEntity, object>>[] includeEntities)
    {
        var query = Context.Set<TEntity>().AsQueryable();
        if (includeEntities.Length > 0)
        {
            query = query.IncludeMultiple(includeEntities).AsSplitQuery();
        }
        if (!string.IsNullOrWhiteSpace(linqFilterString))
        {
            // Dynamic LINQ parses the string at run time against TEntity's members, so a property
            // name that does not exist throws when the query is built.
            query = query.Where(linqFilterString);
        }
        if (filters != null && filters.Count > 0)
        {
            query = query.ApplyDynamicFilters(filters);
        }
        if (!string.IsNullOrWhiteSpace(linqSortString))
        {
            // With both a sort string and sort descriptors, the string ordering is applied first
            // and the descriptor ordering is then applied to the result.
            query = query.OrderBy(linqSortString);
        }
        if (sorts != null && sorts.Count > 0)
        {
            query = query.ApplyDynamicOrders(sorts);
        }
        query = query.IncludeTranslates(IsTranslateEnabled);
        if (IsNoTrackingEnabled)
        {
            query = query.AsNoTracking();
        }
        return (expression is not null ? query.Where(expression) : query).ToList();
    }
    /// <summary>
    /// Builds the same pipeline as GetList, then applies the selector as the final step, so the
    /// projection runs in the query and only the selected shape is materialised.
    /// </summary>
    public IEnumerable<TResult> GetListWithProjection<TResult>(Expression<Func<TEntity, TResult>> selector, Expression<Func<TEntity, bool>>? expression = null, string? linqFilterString = null, string? linqSortString = null, List<FilterDescriptor> filters = null, List<OrderDescriptor> sorts = null, params Expression<Func<TEntity, object>>[] includeEntities)
    {
        var query = Context.Set<TEntity>().AsQueryable();
        if (includeEntities.Length > 0)
        {
            query = query.IncludeMultiple(includeEntities).AsSplitQuery();
        }
        if (!string.IsNullOrWhiteSpace(linqFilterString))
        {
            query = query.Where(linqFilterString);
        }
        if (filters != null && filters.Count > 0)
        {
            query = query.ApplyDynamicFilters(filters);
        }
        if (!string.IsNullOrWhiteSpace(linqSortString))
        {
            query = query.OrderBy(linqSortString);
        }
        if (sorts != null && sorts.Count > 0)
        {
            query = query.ApplyDynamicOrders(sorts);
        }
        query = query.IncludeTranslates(IsTranslateEnabled);
        if (IsNoTrackingEnabled)
        {
            query = query.AsNoTracking();
        }
        return (expression is not null ? query.Where(expression) : query).Select(selector).ToList();
    }
    /// <summary>
    /// Asynchronous counterpart of GetList, with the query built in GetInternalListAsync.
    /// </summary>
    public async Task<IEnumerable<TEntity>> GetListAsync(Expression<Func<TEntity, bool>>? expression = null, string? linqFilterString = null, string? linqSortString = null, List<FilterDescriptor> filters = null, List<OrderDescriptor> sorts = null, params Expression<Func<TEntity, object>>[] includeEntities)
    {
        return await GetInternalListAsync(expression, linqFilterString, linqSortString, filters, sorts, includeEntities).ConfigureAwait(false);
    }
    public async Task<IEnumerable<TResult>> GetListWithProjectionAsync<TResult>(Expression<Func<TEntity, TResult>> selector, Expression<Func<TEntity, bool>>? expression = null, string? linqFilterString = null, string? linqSortString = null, List<FilterDescriptor>? filters = null, List<OrderDescriptor> sorts = null, params Expression<Func<TEntity, object>>[] includeEntities)
    {
        return await GetInternalListAsync(selector, expression, linqFilterString, linqSortString, filters, sorts, includeEntities).ConfigureAwait(false);
    }
    /// <summary>
    /// Unpacks page number, page size, filter and sort strings and descriptor lists from the
    /// request and passes them to the overload that takes explicit page and size.
    /// </summary>
    public async Task<PagingResult<TEntity>> GetListForPagingAsync(PaginationRequest paginationRequest, Expression<Func<TEntity, bool>>? expression = null, params Expression<Func<TEntity, object>>[] includeEntities)
    {
        return await GetListForPagingAsync(paginationRequest.PageNumber, paginationRequest.PageSize, expression, paginationRequest.LinqFilterString, paginationRequest.LinqSortString, paginationRequest.Filters, paginationRequest.Sorts, includeEntities).ConfigureAwait(false);
    }

    /// <summary>
    /// Unlike the other reads, this query always uses AsNoTracking whatever IsNoTrackingEnabled is,
    /// and the expression predicate is applied first rather than last.
    /// </summary>
    public async Task<PagingResult<TEntity>> GetListForPagingAsync(int page, int size, Expression<Func<TEntity, bool>>? expression = null, string? linqFilterString = null, string? linqSortString = null, List<FilterDescriptor>? filters = null, List<OrderDescriptor>? sorts = null, params Expression<Func<TEntity, object>>[] includeEntities)
    {
        // A size of zero is read as ten, so page 3 with size 0 asks for rows 21 to 30, assuming
        // one-based pages. Negative sizes are not changed here.
        if (size == 0)
        {
            size = 10;
        }
        var query = Context.Set<TEntity>().AsNoTracking();
        if (includeEntities.Length > 0)
        {
            query = query.IncludeMultiple(includeEntities).AsSplitQuery();
        }
        if (expression != null)
        {
            query = query.Where(expression);
        }
        if (!string.IsNullOrWhiteSpace(linqFilterString))
        {
            query = query.Where(linqFilterString);
        }
        if (filters != null && filters.Count > 0)
        {
            query = query.ApplyDynamicFilters(filters);
        }
        if (!string.IsNullOrWhiteSpace(linqSortString))
        {
            query = query.OrderBy(linqSortString);
        }
        if (sorts != null && sorts.Count > 0)
        {
            query = query.ApplyDynamicOrders(sorts);
        }
        // When the caller gave no ordering, one is supplied so that paging over the same data
        // gives repeatable pages.
        if (string.IsNullOrWhiteSpace(linqSortString) && (sorts == null || sorts.Count == 0))
        {
            // Takes the first public property that has a Key attribute; for a property Id marked
            // with Key, this runs OrderBy("Id"). An entity whose key is configured only through
            // the fluent API has no such attribute, so no ordering is added.
            var key = typeof(TEntity).GetProperties().FirstOrDefault(p => Attribute.IsDefined(p, typeof(KeyAttribute)));
            if (key != null)
            {
                query = query.OrderBy(key.Name ?? "");
            }
        }
        query = query.IncludeTranslates(IsTranslateEnabled);
        // Page slicing and the total count are done by ToPaginatedListAsync.
        return await query.ToPaginatedListAsync(page, size).ConfigureAwait(false);
    }
    /// <summary>
    /// Same filtering, sorting and default key ordering as the entity paging overload; the selector
    /// is handed to ToPaginatedListAsync so each page is projected there.
    /// </summary>
    public async Task<PagingResult<TResult>> GetListForPagingWithProjectionAsync<TResult>(int page, int size, Expression<Func<TEntity, TResult>> selector, Expression<Func<TEntity, bool>>? expression = null, string? linqFilterString = null, string? linqSortString = null, List<FilterDescriptor>? filters = null, List<OrderDescriptor>? sorts = null, params Expression<Func<TEntity, object>>[] includeEntities)
    {
        if (size == 0)
        {
            size = 10;
        }
        var query = Context.Set<TEntity>().AsNoTracking();
        if (includeEntities.Length > 0)
        {
            query = query.IncludeMultiple(includeEntities).AsSplitQuery();
        }
        if (expression != null)
        {
            query = query.Where(expression);
        }
        if (!string.IsNullOrWhiteSpace(linqFilterString))
        {
            query = query.Where(linqFilterString);
        }
        if (filters != null && filters.Count > 0)
        {
            query = query.ApplyDynamicFilters(filters);
        }
        if (!string.IsNullOrWhiteSpace(linqSortString))
        {
            query = query.OrderBy(linqSortString);
        }
        if (sorts != null && sorts.Count > 0)
        {
            query = query.ApplyDynamicOrders(sorts);
        }
        if (string.IsNullOrWhiteSpace(linqSortString) && (sorts == null || sorts.Count == 0))
        {
            var key = typeof(TEntity).GetProperties().FirstOrDefault(p => Attribute.IsDefined(p, typeof(KeyAttribute)));
            if (key != null)
            {
                query = query.OrderBy(key.Name ?? "");
            }
        }
        query = query.IncludeTranslates(IsTranslateEnabled);
        return await query.ToPaginatedListAsync(selector, page, size).ConfigureAwait(false);
    }
    /// <summary>
    /// Unpacks the request into the explicit page, size, filter and sort overload of the projection
    /// paging method.
    /// </summary>
    public async Task<PagingResult<TResult>> GetListForPagingWithProjectionAsync<TResult>(PaginationRequest paginationRequest, Expression<Func<TEntity, TResult>> selector, Expression<Func<TEntity, bool>>? expression = null, params Expression<Func<TEntity, object>>[] includeEntities)
    {
        return await GetListForPagingWithProjectionAsync(paginationRequest.PageNumber, paginationRequest.PageSize, selector, expression, paginationRequest.LinqFilterString, paginationRequest.LinqSortString, paginationRequest.Filters, paginationRequest.Sorts, includeEntities).ConfigureAwait(false);
    }

    /// <summary>
    /// Virtual, so a derived repository can add work around saving; InTransaction calls this method
    /// and so picks up any override.
    /// </summary>
    public virtual int SaveChanges()
    {
        return Context.SaveChanges();
    }
    public virtual Task<int> SaveChangesAsync()
    {
        return Context.SaveChangesAsync();
    }
    /// <summary>
    /// Returns the raw DbSet with none of the include, translation or no-tracking steps, so the
    /// caller composes the whole query.
    /// </summary>
    public IQueryable<TEntity> Query()
    {
        return Context.Set<TEntity>();
    }
    /// <summary>
    /// EF Core turns each interpolated hole into a database parameter rather than pasting it into
    /// the SQL text. The task yields the number of affected rows.
    /// </summary>
    public Task<int> Execute(FormattableString interpolatedQueryString)
    {
        return Context.Database.ExecuteSqlInterpolatedAsync(interpolatedQueryString);
    }
    /// <summary>
    /// Runs the action and SaveChanges as one unit and returns the action's result, or
    /// default(TResult) when a failure is passed to exceptionAction instead of rethrown.
    /// </summary>
    public TResult? InTransaction<TResult>(Func<TResult?> action, Action? successAction = null, Action<Exception>? exceptionAction = null)
    {
        var result = default(TResult);
        try
        {
            // The EF Core in-memory provider does not support transactions, so for a provider name
            // ending in InMemory the action and save run without one and nothing is rolled back on
            // failure.
            if (Context.Database.ProviderName?.EndsWith("InMemory") == true)
            {
                result = action();
                SaveChanges();
            }
            else
            {
                using var transaction = Context.Database.BeginTransaction();
                try
                {
                    result = action();
                    SaveChanges();
                    // Commit happens only after both the action and SaveChanges succeed; any
                    // exception from either rolls back and is rethrown to the outer handler.
                    transaction.Commit();
                }
                catch (Exception)
                {
                    transaction.Rollback();
                    throw;
                }
            }
            // Called only after a successful commit, or after a successful save on the in-memory
            // path; an exception thrown here also reaches the outer catch.
            successAction?.Invoke();
        }
        catch (Exception ex)
        {
            if (exceptionAction == null)
            {
                // Without a handler the original exception is rethrown with its stack trace kept.
                throw;
            }
            exceptionAction(ex);
        }

        return result;
    }
    /// <summary>
    /// Counts against the raw set, so the translation and no-tracking flags have no effect; a null
    /// expression counts every row.
    /// </summary>
    public Task<int> GetCountAsync(Expression<Func<TEntity, bool>>? expression = null)
    {
        return expression is null ? Context.Set<TEntity>().CountAsync() : Context.Set<TEntity>().CountAsync(expression);
    }
    public int GetCount(Expression<Func<TEntity, bool>>? expression = null)
    {
        return expression is null ? Context.Set<TEntity>().Count() : Context.Set<TEntity>().Count(expression);
    }
    /// <summary>
    /// Asynchronous twin of Get, with the same order of includes, translation step and tracking
    /// choice, ending in FirstOrDefaultAsync.
    /// </summary>
    private async Task<TEntity> GetInternalAsync(Expression<Func<TEntity, bool>> expression, params Expression<Func<TEntity, object>>[] includeEntities)
    {
        var query = Context.Set<TEntity>().AsQueryable();
        if (includeEntities.Length > 0)
        {
            query = query.IncludeMultiple(includeEntities).AsSplitQuery();
        }
        query = query.IncludeTranslates(IsTranslateEnabled);
        if (IsNoTrackingEnabled)
        {
            query = query.AsNoTracking();
        }
        return await query.FirstOrDefaultAsync(expression).ConfigureAwait(false);
    }
    /// <summary>
    /// Asynchronous twin of GetList; the expression predicate, when given, is applied after all
    /// dynamic filters and orderings.
    /// </summary>
    private async Task<IEnumerable<TEntity>> GetInternalListAsync(Expression<Func<TEntity, bool>>? expression = null, string? linqFilterString = null, string? linqSortString = null, List<FilterDescriptor>? filters = null, List<OrderDescriptor> sorts = null, params Expression<Func<TEntity, object>>[] includeEntities)
    {
        var query = Context.Set<TEntity>().AsQueryable();
        if (includeEntities.Length > 0)
        {
            query = query.IncludeMultiple(includeEntities).AsSplitQuery();
        }
        if (!string.IsNullOrWhiteSpace(linqFilterString))
        {
            query = query.Where(linqFilterString);
        }
        if (filters != null && filters.Count > 0)
        {
            query = query.ApplyDynamicFilters(filters);
        }
        if (!string.IsNullOrWhiteSpace(linqSortString))
        {
            query = query.OrderBy(linqSortString);
        }
        if (sorts != null && sorts.Count > 0)
        {
            query = query.ApplyDynamicOrders(sorts);
        }
        query = query.IncludeTranslates(IsTranslateEnabled);
        if (IsNoTrackingEnabled)
        {
            query = query.AsNoTracking();
        }
        return (expression is not null ? await query.Where(expression).ToListAsync().ConfigureAwait(false) : await query.ToListAsync().ConfigureAwait(false));
    }
    /// <summary>
    /// Projection version of GetInternalListAsync; the selector is applied after the optional
    /// predicate so that filtering uses entity members and not projected ones.
    /// </summary>
    private async Task<IEnumerable<TResult>> GetInternalListAsync<TResult>(Expression<Func<TEntity, TResult>> selector, Expression<Func<TEntity, bool>>? expression = null, string? linqFilterString = null, string? linqSortString = null, List<FilterDescriptor>? filters = null, List<OrderDescriptor> sorts = null, params Expression<Func<TEntity, object>>[] includeEntities)
    {
        var query = Context.Set<TEntity>().AsQueryable();
        if (includeEntities.Length > 0)
        {
            query = query.IncludeMultiple(includeEntities).AsSplitQuery();
        }
        if (!string.IsNullOrWhiteSpace(linqFilterString))
        {
            query = query.Where(linqFilterString);
        }
        if (filters != null && filters.Count > 0)
        {
            query = query.ApplyDynamicFilters(filters);
        }
        if (!string.IsNullOrWhiteSpace(linqSortString))
        {
            query = query.OrderBy(linqSortString);
        }
        if (sorts != null && sorts.Count > 0)
        {
            query = query.ApplyDynamicOrders(sorts);
        }
        query = query.IncludeTranslates(IsTranslateEnabled);
        if (IsNoTrackingEnabled)
        {
            query = query.AsNoTracking();
        }
        return expression is null ? await query.Select(selector).ToListAsync().ConfigureAwait(false) : await query.Where(expression).Select(selector).ToListAsync().ConfigureAwait(false);
    }
    /// <summary>
    /// Returns the same instance for chaining, such as repo.DisableTranslation().GetList(), and the
    /// change lasts for every later call on this instance.
    /// </summary>
    public IEntityRepository<TEntity> DisableTranslation()
    {
        IsTranslateEnabled = false;
        return this;
    }
    /// <summary>
    /// Returns the same instance for chaining; the paging methods already use no-tracking, and this
    /// flag changes the other reads.
    /// </summary>
    public IEntityRepository<TEntity> EnableNoTracking()
    {
        IsNoTrackingEnabled = true;
        return this;
    }
}
