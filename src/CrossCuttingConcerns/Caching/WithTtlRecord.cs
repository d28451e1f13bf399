/*
 * Pairs a value with an absolute UTC expiry and reports the time left as whole seconds or minutes.
 */
namespace Lorvevia.Core.CrossCuttingConcerns.Caching;

public class WithTtlRecord<T>
{
    public WithTtlRecord()
    {

    }

    public WithTtlRecord(T value, TimeSpan ttl)
    {
        Value = value;
        // Expiry is fixed at construction: now plus the TTL.
        ExpireDateTime = DateTime.UtcNow.AddSeconds(ttl.TotalSeconds);
    }

    public long GetTtlInSeconds()
    {
        // The cast truncates, so 90.9 seconds left gives 90. Past expiry gives a negative value,
        // as does the parameterless constructor's default expiry.
        return (long)(ExpireDateTime - DateTime.UtcNow).TotalSeconds;
    }

    public long GetTtlInMinutes()
    {
        return (long)(ExpireDateTime - DateTime.UtcNow).TotalMinutes;
    }

    public DateTime ExpireDateTime { get; set; }
    public T Value { get; set; }
}
