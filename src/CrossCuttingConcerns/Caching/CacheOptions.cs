/*
 * Extends FusionCache options with connection settings and a translation TTL, and sets the
 * defaults every cache entry starts with.
 */
using ZiggyCreatures.Caching.Fusion;

namespace Lorvevia.Core.CrossCuttingConcerns.Caching;

public class CacheOptions : FusionCacheOptions
{
    public string Host { get; set; }
    public string Password { get; set; }
    public int Database { get; set; }
    public int Port { get; set; }
    public long TranslateServiceTtlInSeconds { get; set; }

    public CacheOptions()
    {
        TranslateServiceTtlInSeconds = 1800; // 30 minutes

        // Entries last 10 minutes in memory and 30 minutes in the distributed cache. When a
        // refresh fails, the expired value keeps being served for up to 2 hours, with a retry
        // after 1 minute. With a threshold of 0.9, a 10-minute entry starts a background refresh
        // after 9 minutes.
        DefaultEntryOptions = new FusionCacheEntryOptions
        {
            Duration = TimeSpan.FromMinutes(10),
            DistributedCacheDuration = TimeSpan.FromMinutes(30),
            AllowTimedOutFactoryBackgroundCompletion = true,
            AllowBackgroundBackplaneOperations = true,
            IsFailSafeEnabled = true,
            FailSafeThrottleDuration = TimeSpan.FromMinutes(1),
            FailSafeMaxDuration = TimeSpan.FromHours(2),
            EagerRefreshThreshold = 0.9f
        };

        // Failed distributed-cache and backplane operations are retried automatically.
        EnableAutoRecovery = true;
    }
}
