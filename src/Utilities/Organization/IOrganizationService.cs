using Lorvevia.Core.Entities.Concrete;
using Lorvevia.Core.Utilities.Security.Jwt;

namespace Lorvevia.Core.Utilities.Organization;

/// <summary>
/// Service for managing organization context and switching.
/// </summary>
public interface IOrganizationService
{
    /// <summary>
    /// Switches the user's active organization and regenerates JWT tokens with new organization context.
    /// </summary>
    /// <param name="userId">User ID</param>
    /// <param name="organizationId">Target organization ID</param>
    /// <returns>New access token with updated organization context</returns>
    Task<IAccessToken> SwitchOrganizationAsync(long userId, long organizationId);

    /// <summary>
    /// Gets all organizations that the current user has access to.
    /// </summary>
    /// <param name="userId">User ID</param>
    /// <returns>List of organizations user can access</returns>
    Task<List<Entities.Concrete.Organization>> GetUserOrganizationsAsync(long userId);

    /// <summary>
    /// Gets the current active organization from context.
    /// </summary>
    /// <returns>Current organization or null if not set</returns>
    Task<Entities.Concrete.Organization> GetCurrentOrganizationAsync();

    /// <summary>
    /// Gets the current active organization ID from context.
    /// </summary>
    /// <returns>Current organization ID or 0 if not set</returns>
    Task<long> GetCurrentOrganizationIdAsync();
}
