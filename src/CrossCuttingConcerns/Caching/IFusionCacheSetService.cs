/*
 * Declares async, cancellable operations that treat one string-keyed cache entry as a set of T:
 * add with an optional time-to-live, test membership, remove, read the whole HashSet and clear.
 */
using System.Threading.Tasks;

namespace Lorvevia.Core.CrossCuttingConcerns.Caching;

using System.Collections.Generic;
using System.Threading;

public interface IFusionCacheSetService<T>
{
    Task<bool> TryAddAsync(string cacheKey, T item, TimeSpan? ttl = null, CancellationToken token = default);

    Task<bool> ContainsAsync(string cacheKey, T item, CancellationToken token = default);

    Task<bool> RemoveAsync(string cacheKey, T item, CancellationToken token = default);

    Task<HashSet<T>> GetAllAsync(string cacheKey, CancellationToken token = default);

    Task ClearAsync(string cacheKey, CancellationToken token = default);
}
