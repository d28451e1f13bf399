using Lorvevia.Core.Entities.Concrete;

namespace Lorvevia.Core.Utilities.TwoFactorAuth;

/// <summary>
/// Interface for implementing different two-factor authentication providers.
/// </summary>
public interface ITwoFactorAuthProvider
{
    /// <summary>
    /// Gets the unique name of the provider.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Sends the verification code to the user using this provider.
    /// </summary>
    /// <param name="user">User to send the code to</param>
    /// <param name="code">Verification code</param>
    Task SendCodeAsync(User user, string code);
}
