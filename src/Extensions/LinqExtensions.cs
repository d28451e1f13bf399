/*
 * Builds Entity Framework queries at run time: eager-load paths from include expressions, filters
 * and sort orders turned into expression trees from descriptor lists, and paging that counts the
 * whole query before taking one page. Filter values not already of the property's type are read as
 * JsonElement and converted before being embedded as constants. Anything that cannot be resolved
 * or converted drops only that filter or sort entry. The paging methods load the full source into
 * memory when EF reports an untranslatable query, and wrap every other failure as an
 * internal-server-error LorveviaApiException.
 */
using Microsoft.EntityFrameworkCore;
using Lorvevia.Core.Entities;
using Lorvevia.Core.Entities.Concrete;
using Lorvevia.Core.Enums;
using Lorvevia.Core.Exceptions;
using Lorvevia.Core.Utilities.Interceptors;
using Lorvevia.Core.Utilities.Results;
using System.Linq.Expressions;
using System.Net;
using System.Text.Json;

namespace Lorvevia.Core.Extensions;

public static class LinqExtensions
{
    /// <summary>
    /// Shared by every fallback conversion in CreateConstantExpression, so enum-typed filter values
    /// can be deserialized from a JSON string.
    /// </summary>
    private static readonly JsonSerializerOptions EnumNameOptions = new() { Converters = { new System.Text.Json.Serialization.JsonStringEnumConverter() } };

    /// <summary>
    /// Applies each include in array order onto the query, and a null array returns the query as
    /// is. Plain member lambdas go through the typed Include, while a lambda whose body is a Select
    /// call becomes a string path.
    /// </summary>
    public static IQueryable<T> IncludeMultiple<T>(this IQueryable<T> query, params Expression<Func<T, object>>[]? includes) where T : class
    {
        if (includes == null)
        {
            return query;
        }

        return includes.Aggregate(query, (current, include) =>
        {
            // Eğer include bir Select içeriyorsa, özelleştirme yap
            if (include.Body is MethodCallExpression methodCall && methodCall.Method.Name == "Select")
            {
                // Handles includes written as x => x.Collection.Select(c => c.Member) by turning
                // them into a dotted string path, e.g. OrderDetails.Product.
                var sourceMember = methodCall.Arguments[0] as MemberExpression;
                // Either part is null when the Select argument is not a simple member access, for
                // example a method call inside the inner lambda.
                var selectedProperty = (methodCall.Arguments[1] as LambdaExpression)?.Body as MemberExpression;

                // A selected scalar, e.g. OrderDetails.Select(d => d.ProductId), is no navigation, so
                // only the collection is included.
                var includePath = selectedProperty != null && (selectedProperty.Type.IsValueType || selectedProperty.Type == typeof(string) || selectedProperty.Type == typeof(byte[]))
                    ? sourceMember?.Member.Name
                    : $"{sourceMember?.Member.Name}.{selectedProperty?.Member.Name}"; // Örnek: OrderDetails.Product
                // The string overload of Include resolves each dotted segment by navigation name.
                return current.Include(includePath);
            }
            else
            {
                return current.Include(include);
            }
        });
    }

    /// <summary>
    /// Runs a COUNT over the whole source, then fetches one 1-based page. A pageSize of 0 means
    /// everything on one page, so 45 rows with size 0 give pageSize 45 and all 45 items. The source
    /// should be ordered before this call, because Skip and Take on an unordered query give no
    /// stable page contents.
    /// </summary>
    public static async Task<PagingResult<T>> ToPaginatedListAsync<T>(
        this IQueryable<T> source,
        int pageNumber,
        int pageSize,
        CancellationToken cancellationToken = default)
    {
        // Set only when EF's InvalidOperationException message contains "could not be translated".
        // It carries that outcome out of the catch, so the in-memory fallback runs after the try
        // and reports its own errors with its own message.
        var translationFailed = false;

        try
        {
            // Counts the unpaged query, so TotalCount covers every matching row, not just the
            // returned page.
            var totalCount = await source.CountAsync(cancellationToken).ConfigureAwait(false);

            if (pageSize == 0)
                pageSize = totalCount;

            // Page numbers are 1-based: page 3 of size 20 skips 40 rows. Page 0 skips none, as the
            // in-memory fallback does.
            var items = await source
                .Skip(Math.Max(0, (pageNumber - 1) * pageSize))
                .Take(pageSize)
                .ToListAsync(cancellationToken).ConfigureAwait(false);

            return new PagingResult<T>(items, totalCount, pageNumber, pageSize);
        }
        catch (InvalidOperationException ex) when (ex.Message.Contains("could not be translated"))
        {
            // Query translation hatası varsa, client-side evaluation'a geç
            translationFailed = true;
        }
        catch (Exception ex)
        {
            // Every other exception, cancellation included, becomes a 500 that keeps only the
            // original message text.
            throw new LorveviaApiException(ApiExceptionType.InternalServerError, ex.Message, HttpStatusCode.InternalServerError);
        }

        if (translationFailed)
        {
            // Query translation hatası durumunda client-side evaluation
            try
            {
                // Loads the entire unpaged source into memory; if this load also fails, the catch
                // below reports it as a single 500.
                var allItems = await source.ToListAsync(cancellationToken).ConfigureAwait(false);
                var totalCount = allItems.Count;

                if (pageSize == 0)
                    pageSize = totalCount;

                var items = allItems
                    .Skip((pageNumber - 1) * pageSize)
                    .Take(pageSize)
                    .ToList();

                return new PagingResult<T>(items, totalCount, pageNumber, pageSize);
            }
            catch (Exception ex)
            {
                throw new LorveviaApiException(ApiExceptionType.InternalServerError,
                    $"Query translation failed and client-side fallback also failed: {ex.Message}",
                    HttpStatusCode.InternalServerError);
            }
        }

        // Not reached, because every branch above returns or throws; this line only satisfies the
        // compiler's return-path check and would throw NullReferenceException if reached.
        throw null;
    }

    /// <summary>
    /// Same paging and fallback as the overload above, but each row is projected with selector.
    /// Skip and Take come before Select, so paging counts source rows and, when translated, the
    /// projection runs in the database on that page only.
    /// </summary>
    public static async Task<PagingResult<TResult>> ToPaginatedListAsync<TSource, TResult>(
        this IQueryable<TSource> source,
        Expression<Func<TSource, TResult>> selector,
        int pageNumber,
        int pageSize,
        CancellationToken cancellationToken = default)
    {
        var translationFailed = false;

        try
        {
            var totalCount = await source.CountAsync(cancellationToken).ConfigureAwait(false);

            if (pageSize == 0)
                pageSize = totalCount;

            var projectedQuery = source
                .Skip(Math.Max(0, (pageNumber - 1) * pageSize))
                .Take(pageSize)
                .Select(selector);

            var items = await projectedQuery.ToListAsync(cancellationToken).ConfigureAwait(false);

            return new PagingResult<TResult>(items, totalCount, pageNumber, pageSize);
        }
        catch (InvalidOperationException ex) when (ex.Message.Contains("could not be translated"))
        {
            // Query translation hatası varsa, client-side evaluation'a geç
            translationFailed = true;
        }
        catch (Exception ex)
        {
            throw new LorveviaApiException(ApiExceptionType.InternalServerError, ex.Message, HttpStatusCode.InternalServerError);
        }

        if (translationFailed)
        {
            // Query translation hatası durumunda client-side evaluation
            try
            {
                var allItems = await source.ToListAsync(cancellationToken).ConfigureAwait(false);
                var totalCount = allItems.Count;

                if (pageSize == 0)
                    pageSize = totalCount;

                // The fallback compiles the selector and runs it only on the in-memory page, after
                // Skip and Take.
                var items = allItems
                    .Skip((pageNumber - 1) * pageSize)
                    .Take(pageSize)
                    .Select(selector.Compile())
                    .ToList();

                return new PagingResult<TResult>(items, totalCount, pageNumber, pageSize);
            }
            catch (Exception ex)
            {
                throw new LorveviaApiException(ApiExceptionType.InternalServerError,
                    $"Query translation failed and client-side fallback also failed: {ex.Message}",
                    HttpStatusCode.InternalServerError);
            }
        }

        // Unreachable for the same reason as in the overload above.
        throw null;
    }

    /// <summary>
    /// Folds the filters left to right into one predicate. The LogicalOperator of each later kept
    /// filter joins it to everything built so far, and the first kept filter's operator goes
    /// unused. Filters A, B(OR), C(AND) give (A || B) &amp;&amp; C, with no precedence between AND
    /// and OR. An unknown property or an unconvertible value drops only that filter, while an
    /// unknown logical or comparison operator throws NotSupportedException.
    /// </summary>
    public static IQueryable<T> ApplyDynamicFilters<T>(this IQueryable<T> query, List<FilterDescriptor>? filters)
    {
        if (filters == null || filters.Count == 0)
        {
            return query;
        }

        Expression? filterExpression = null;
        // One parameter is shared by every generated sub-expression, because the final lambda can
        // bind only the parameter instance its body refers to.
        var parameter = Expression.Parameter(typeof(T), "x");

        foreach (var filterDescriptor in filters)
        {
            var expression = CreateFilterExpression<T>(filterDescriptor, parameter);
            if (expression != null)
            {
                if (filterExpression == null)
                    filterExpression = expression;
                else
                    filterExpression = filterDescriptor.LogicalOperator.ToUpper() switch
                    {
                        "AND" => Expression.AndAlso(filterExpression, expression),
                        "OR" => Expression.OrElse(filterExpression, expression),
                        _ => throw new NotSupportedException($"Logical operator {filterDescriptor.LogicalOperator} is not supported.")
                    };
            }
        }

        if (filterExpression == null)
        {
            return query;
        }

        var lambda = Expression.Lambda<Func<T, bool>>(filterExpression, parameter);
        return query.Where(lambda);
    }

    /// <summary>
    /// Chains sorts in list order. The first entry whose property resolves becomes OrderBy or
    /// OrderByDescending, and later ones become ThenBy variants. Unresolved names are skipped
    /// without taking the primary slot, so [Missing, Name desc, Id] gives
    /// OrderByDescending(Name).ThenBy(Id).
    /// </summary>
    public static IQueryable<T> ApplyDynamicOrders<T>(this IQueryable<T> query, List<OrderDescriptor>? orders)
    {
        if (orders == null || orders.Count == 0)
        {
            return query;
        }

        var parameter = Expression.Parameter(typeof(T), "x");
        MethodCallExpression? orderByCallExpression = null;

        foreach (var order in orders)
        {
            // Case-insensitive lookup of a public instance property of T; dotted paths to nested
            // members find nothing here.
            var propertyInfo = typeof(T).GetProperty(order.Property, System.Reflection.BindingFlags.IgnoreCase | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if (propertyInfo == null)
            {
                continue; // Özellik bulunamadıysa devam et
            }

            var propertyAccess = Expression.Property(parameter, propertyInfo);
            var lambda = Expression.Lambda(propertyAccess, parameter);
            var methodName = order.OrderDirection == OrderDirection.Descending
                ? (orderByCallExpression == null ? "OrderByDescending" : "ThenByDescending")
                : (orderByCallExpression == null ? "OrderBy" : "ThenBy");

            // Builds a call to the generic Queryable method with type arguments T and the property
            // type. It is applied to the previous sort call or, the first time, to the query's own
            // expression. Quote makes the key selector an expression-tree argument, as IQueryable
            // methods require.
            orderByCallExpression = Expression.Call(
                typeof(Queryable),
                methodName,
                new Type[] { query.ElementType, propertyInfo.PropertyType },
                orderByCallExpression == null ? query.Expression : orderByCallExpression,
                Expression.Quote(lambda));
        }

        // With no resolved property the original query is returned; otherwise the same provider
        // builds the sorted query.
        return orderByCallExpression == null ? query : query.Provider.CreateQuery<T>(orderByCallExpression);
    }

    /// <summary>
    /// Sets the static TranslationContext.TranslateEnabled as a side effect and returns the same
    /// query object. The flag becomes true only when T implements ITranslatable and
    /// translateEnabled is true; any other T sets it to false.
    /// </summary>
    public static IQueryable<T> IncludeTranslates<T>(this IQueryable<T> query, bool translateEnabled = true) where T : class
    {
        TranslationContext.TranslateEnabled = typeof(ITranslatable).IsAssignableFrom(typeof(T)) && translateEnabled;
        return query;
    }

    /// <summary>
    /// Builds one predicate for a filter, or recursively for a group. When SubFilters is non-empty,
    /// the group's own property, operator and value are ignored, and its sub-filters are folded the
    /// same way ApplyDynamicFilters folds the top level. Returns null when the property is unknown,
    /// the value cannot be converted, or every sub-filter is dropped, and the caller then skips it.
    /// </summary>
    private static Expression? CreateFilterExpression<T>(FilterDescriptor filterDescriptor, ParameterExpression parameter)
    {
        if (filterDescriptor.SubFilters != null && filterDescriptor.SubFilters.Count != 0)
        {
            Expression? subFilterExpression = null;
            foreach (var subFilter in filterDescriptor.SubFilters)
            {
                var expression = CreateFilterExpression<T>(subFilter, parameter);
                if (expression != null)
                {
                    if (subFilterExpression == null)
                        subFilterExpression = expression;
                    else
                        subFilterExpression = subFilter.LogicalOperator.ToUpper() switch
                        {
                            "AND" => Expression.AndAlso(subFilterExpression, expression),
                            "OR" => Expression.OrElse(subFilterExpression, expression),
                            _ => throw new NotSupportedException($"Logical operator {subFilter.LogicalOperator} is not supported.")
                        };
                }
            }
            return subFilterExpression;
        }

        var propertyInfo = typeof(T).GetProperty(filterDescriptor.PropertyName, System.Reflection.BindingFlags.IgnoreCase | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
        if (propertyInfo == null)
        {
            return null;
        }

        var propertyAccess = Expression.Property(parameter, propertyInfo);
        // Converts Value to the property type; null here means either no value or a failed
        // conversion.
        var constant = CreateConstantExpression(filterDescriptor.Value, propertyInfo.PropertyType);
        // A null value drops the filter, except for the isnull, isnotnull, isempty and isnotempty
        // operators that do not need one.
        if (constant == null && filterDescriptor.Operator.ToLowerInvariant() is not ("isnull" or "isnotnull" or "isempty" or "isnotempty"))
        {
            return null;
        }

        // Operators match case-insensitively. The text operators look up an instance method by
        // name on the property type, so they suit string properties. isnull and isnotnull compare
        // with a null of the property's type, and isempty and isnotempty compare with the empty
        // string, ignoring any Value. Example: a decimal Price with GreaterThan and JSON 100 gives
        // x => x.Price > 100m.
        return filterDescriptor.Operator.ToLowerInvariant() switch
        {
            "equals" => Expression.Equal(propertyAccess, constant),
            "notequals" => Expression.NotEqual(propertyAccess, constant),
            "contains" => Expression.Call(propertyAccess, "Contains", null, constant),
            "startswith" => Expression.Call(propertyAccess, "StartsWith", null, constant),
            "endswith" => Expression.Call(propertyAccess, "EndsWith", null, constant),
            "greaterthan" => Expression.GreaterThan(propertyAccess, constant),
            "greaterthanorequal" => Expression.GreaterThanOrEqual(propertyAccess, constant),
            "lessthan" => Expression.LessThan(propertyAccess, constant),
            "lessthanorequal" => Expression.LessThanOrEqual(propertyAccess, constant),
            "isnull" => Expression.Equal(propertyAccess, Expression.Constant(null, propertyInfo.PropertyType)),
            "isnotnull" => Expression.NotEqual(propertyAccess, Expression.Constant(null, propertyInfo.PropertyType)),
            "isempty" => Expression.Equal(propertyAccess, Expression.Constant(string.Empty)),
            "isnotempty" => Expression.NotEqual(propertyAccess, Expression.Constant(string.Empty)),
            _ => throw new NotSupportedException($"Operator {filterDescriptor.Operator} is not supported.")
        };
    }

    /// <summary>
    /// Turns a filter value into a constant of the target type. A value already of that type passes
    /// straight through to the final return. Otherwise, for the listed types, it must be a
    /// JsonElement of the matching JSON kind. Any cast or read failure is logged and returns null,
    /// so a JSON string "42" for an int property drops the filter rather than failing the query.
    /// </summary>
    private static Expression? CreateConstantExpression(object value, Type targetType)
    {
        try
        {
            if (value == null)
                return null;

            if (targetType == typeof(string) && value is not string)
            {
                return Expression.Constant(((JsonElement)value).GetString());
            }
            if (targetType == typeof(int) && value is not int)
            {
                return Expression.Constant(((JsonElement)value).GetInt32());
            }
            if (targetType == typeof(long) && value is not long)
            {
                return Expression.Constant(((JsonElement)value).GetInt64());
            }
            if (targetType == typeof(decimal) && value is not decimal)
            {
                return Expression.Constant(((JsonElement)value).GetDecimal());
            }
            if (targetType == typeof(double) && value is not double)
            {
                return Expression.Constant(((JsonElement)value).GetDouble());
            }
            if (targetType == typeof(float) && value is not float)
            {
                return Expression.Constant(((JsonElement)value).GetSingle());
            }
            if (targetType == typeof(Guid) && value is not Guid)
            {
                return Expression.Constant(((JsonElement)value).GetGuid());
            }
            if (targetType == typeof(bool) && value is not bool)
            {
                return Expression.Constant(((JsonElement)value).GetBoolean());
            }
            if (targetType == typeof(DateTime) && value is not DateTime)
            {
                return Expression.Constant(((JsonElement)value).GetDateTime());
            }

            // Types not listed, such as nullable or enum properties, read a JsonElement as the
            // property type; an enum takes a member name or its number.
            return Expression.Constant(value is JsonElement element ? element.Deserialize(targetType, EnumNameOptions) : value, targetType);
        }
        catch (Exception ex)
        {
            // The error goes only to the console; callers see just a null, and the filter
            // disappears from the query.
            Console.WriteLine($"Error converting value: {value} to {targetType.FullName}. Exception: {ex.Message}");
            return null;
        }
    }
}
