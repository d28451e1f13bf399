/*
 * Tests FusionCacheSetService, which keeps a set of values under one key in FusionCache, and the
 * expiry countdown of WithTtlRecord. The expiry tests wait in real time, so their delays set the
 * margins.
 */
using Lorvevia.Core.CrossCuttingConcerns.Caching;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using ZiggyCreatures.Caching.Fusion;

namespace Lorvevia.Core.Tests;

public class CachingTests
{
    [Fact]
    public async Task A_set_under_one_key_adds_contains_removes_lists_and_clears()
    {
        using var provider = TestServices.Build();
        var sets = new FusionCacheSetService<string>(provider.GetRequiredService<IFusionCache>());

        Assert.True(await sets.TryAddAsync("online", "ada"));
        Assert.True(await sets.TryAddAsync("online", "bob"));
        // A duplicate gives false, so adds behave as on a set.
        Assert.False(await sets.TryAddAsync("online", "ada"));
        Assert.True(await sets.ContainsAsync("online", "bob"));
        Assert.False(await sets.ContainsAsync("offline", "bob"));

        Assert.True(await sets.RemoveAsync("online", "bob"));
        Assert.False(await sets.RemoveAsync("online", "bob"));
        Assert.False(await sets.RemoveAsync("offline", "bob"));
        Assert.Equal(new[] { "ada" }, await sets.GetAllAsync("online"));

        await sets.ClearAsync("online");
        Assert.Empty(await sets.GetAllAsync("online"));
    }

    [Fact]
    public async Task A_set_expires_after_its_ttl()
    {
        using var provider = TestServices.Build();
        // The 5-minute TTL given here applies to "long", which is added without a TTL of its own.
        var sets = new FusionCacheSetService<int>(provider.GetRequiredService<IFusionCache>(), TimeSpan.FromMinutes(5));

        await sets.TryAddAsync("short", 1, TimeSpan.FromMilliseconds(200));
        await sets.TryAddAsync("long", 1);
        await Task.Delay(500);

        // After 500 ms, the 200 ms entry has expired.
        Assert.False(await sets.ContainsAsync("short", 1));
        Assert.True(await sets.ContainsAsync("long", 1));

        // An add past 90% of the TTL, where FusionCache refreshes an entry eagerly, keeps the set.
        await sets.TryAddAsync("late", 1, TimeSpan.FromSeconds(2));
        await Task.Delay(1900);
        await sets.TryAddAsync("late", 2, TimeSpan.FromSeconds(2));
        await Task.Delay(100);
        // Sorted because set order isn't asserted. Both values remain after the second add at 1.9
        // s into a 2 s TTL.
        Assert.Equal(new[] { 1, 2 }, (await sets.GetAllAsync("late")).Order());
    }

    [Fact]
    public void A_record_with_a_ttl_counts_down_from_its_expiry()
    {
        var record = new WithTtlRecord<string>("value", TimeSpan.FromSeconds(90));

        Assert.InRange(record.GetTtlInSeconds(), 88, 90);
        // 90 s gives 1 minute, so the minutes are not rounded up.
        Assert.Equal(1, record.GetTtlInMinutes());
        // An expired record gives a negative TTL, not zero.
        Assert.True(new WithTtlRecord<string> { ExpireDateTime = DateTime.UtcNow.AddSeconds(-91) }.GetTtlInSeconds() < -90);
    }
}
