/*
 * Exposes the caller's user id, name, time zone, IP and user agent, and tenant and organization
 * ids with a switchable active one of each. It also covers an inventory id set directly or from a
 * header, and claim checks.
 */
namespace Lorvevia.Core.Services;

public interface IClaimService
{
    List<string> Claims(string claimType);
    long GetUserId();
    List<long> GetTenantIds();
    long GetActiveTenantId();
    void SwitchTenant(long tenantId);
    List<long> GetOrganizationIds();
    long GetActiveOrganizationId();
    void SwitchOrganization(long organizationId);
    void SetInventoryId(long id);
    void SetInventoryContextFromHeader();
    long GetActiveInventoryId();
    bool GetIsSuperAdmin();
    string GetTimeZone();
    string GetName();
    string GetRemoteIpAddress();
    string GetUserAgent();
    bool HasClaim(string claim);
}
