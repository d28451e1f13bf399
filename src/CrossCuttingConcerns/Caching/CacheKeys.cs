namespace Lorvevia.Core.CrossCuttingConcerns.Caching;

public static class CacheKeys
{
    /// <summary>
    /// Prefix of the key that holds a user's claims in a tenant: "{prefix}={tenantId}|{userId}".
    /// </summary>
    public const string TenantIdUserIdForClaim = "TenantIdUserIdForClaim";
}
