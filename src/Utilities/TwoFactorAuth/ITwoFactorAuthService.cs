using Lorvevia.Core.Entities.Concrete;

namespace Lorvevia.Core.Utilities.TwoFactorAuth;

/// <summary>
/// Service for managing two-factor authentication operations.
/// </summary>
public interface ITwoFactorAuthService
{
    /// <summary>
    /// Creates and sends a verification code for two-factor authentication.
    /// The code is associated with the specified user.
    /// </summary>
    /// <param name="user">User to send the code to</param>
    Task SendCodeAsync(User user);

    /// <summary>
    /// Validates the given verification code for a user.
    /// </summary>
    /// <param name="userId">User ID</param>
    /// <param name="code">Verification code</param>
    Task ValidateCode(long userId, string code);
}
