/*
 * Keeps a HashSet per cache key in FusionCache. Each change reads the set, modifies it in memory
 * and writes the whole set back under the same key. Membership uses T's default equality.
 */
using ZiggyCreatures.Caching.Fusion;

namespace Lorvevia.Core.CrossCuttingConcerns.Caching;

public class FusionCacheSetService<T> : IFusionCacheSetService<T>
{
    private readonly IFusionCache _cache;

    private readonly TimeSpan _defaultTtl;

    public FusionCacheSetService(IFusionCache cache, TimeSpan? defaultTtl = null)
    {
        _cache = cache ?? throw new ArgumentNullException(nameof(cache));

        // Five minutes when no default is given. Removal always uses this value.
        _defaultTtl = defaultTtl ?? TimeSpan.FromMinutes(5);
    }

    public async Task<bool> TryAddAsync(string cacheKey, T item, TimeSpan? ttl = null, CancellationToken token = default)
    {
        var actualTtl = ttl ?? _defaultTtl;

        // Read the set from the cache, or start a new one
        var maybeSet = await _cache.TryGetAsync<HashSet<T>>(cacheKey, token: token).ConfigureAwait(false);
        // A missing key starts an empty set, which is stored only once an item is added.
        var set = maybeSet.HasValue ? maybeSet.Value : new HashSet<T>();

        // A duplicate returns false and writes nothing, so the entry's TTL is not refreshed.
        if (!set.Add(item))
            return false;

        // Update the set in the cache
        await _cache.SetAsync(cacheKey, set, actualTtl, token: token).ConfigureAwait(false);

        return true;
    }

    public async Task<bool> ContainsAsync(string cacheKey, T item, CancellationToken token = default)
    {
        var maybeSet = await _cache.TryGetAsync<HashSet<T>>(cacheKey, token: token).ConfigureAwait(false);
        // A missing key reads as not contained.
        return maybeSet.HasValue && maybeSet.Value.Contains(item);
    }

    public async Task<bool> RemoveAsync(string cacheKey, T item, CancellationToken token = default)
    {
        var maybeSet = await _cache.TryGetAsync<HashSet<T>>(cacheKey, token: token).ConfigureAwait(false);

        if (!maybeSet.HasValue)
            return false;

        var set = maybeSet.Value;
        // A successful removal rewrites the set with the default TTL, not the one given on add. An
        // item added with a one-hour TTL leaves a set that lasts five minutes from the removal.
        if (!set.Remove(item))
            return false;

        // Update the modified set in the cache
        await _cache.SetAsync(cacheKey, set, _defaultTtl, token: token).ConfigureAwait(false);

        return true;
    }

    public async Task<HashSet<T>> GetAllAsync(string cacheKey, CancellationToken token = default)
    {
        var maybeSet = await _cache.TryGetAsync<HashSet<T>>(cacheKey, token: token).ConfigureAwait(false);
        // A missing key yields a new empty set, which is not written to the cache.
        return maybeSet.HasValue ? maybeSet.Value : new HashSet<T>();
    }

    public async Task ClearAsync(string cacheKey, CancellationToken token = default)
    {
        // Drops the whole set, not one item.
        await _cache.RemoveAsync(cacheKey, token: token).ConfigureAwait(false);
    }
}
