/*
 * Contract for issuing a user's access token, optionally scoped to an active tenant and
 * organization, and for creating and checking refresh tokens.
 */
using Lorvevia.Core.Entities.Concrete;
using Lorvevia.Core.Utilities.Security.Jwt;

namespace Lorvevia.Core.Utilities.Security.Jwt;

public interface ITokenHelper
{
    TAccessToken CreateToken<TAccessToken>(User user, long? activeTenantId = null, long? activeOrganizationId = null)
        where TAccessToken : IAccessToken, new();

    string GenerateRefreshToken();

    bool IsRefreshTokenExpired(string input);
}
