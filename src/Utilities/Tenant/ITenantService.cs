using Lorvevia.Core.Utilities.Security.Jwt;

namespace Lorvevia.Core.Utilities.Tenant;

/// <summary>
/// Service for managing tenant context and switching.
/// </summary>
public interface ITenantService
{
    /// <summary>
    /// Switches the user's active tenant and regenerates JWT tokens with new tenant context.
    /// </summary>
    /// <param name="userId">User ID</param>
    /// <param name="tenantId">Target tenant ID</param>
    /// <param name="organizationId">Organization ID for the tenant</param>
    /// <returns>New access token with updated tenant context</returns>
    Task<IAccessToken> SwitchTenantAsync(long userId, long tenantId, long organizationId);

    /// <summary>
    /// Gets all tenants that the current user has access to.
    /// </summary>
    /// <param name="userId">User ID</param>
    /// <returns>List of tenants user can access</returns>
    Task<List<Entities.Concrete.Tenant>> GetUserTenantsAsync(long userId);

    /// <summary>
    /// Gets the current active tenant from context.
    /// </summary>
    /// <returns>Current tenant or null if not set</returns>
    Task<Entities.Concrete.Tenant> GetCurrentTenantAsync();

    /// <summary>
    /// Gets the current active tenant ID from context.
    /// </summary>
    /// <returns>Current tenant ID or 0 if not set</returns>
    Task<long> GetCurrentTenantIdAsync();
}
