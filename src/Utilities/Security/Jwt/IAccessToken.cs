using System;

namespace Lorvevia.Core.Utilities.Security.Jwt
{
    /// <summary>
    /// Settable members let CreateToken fill it after the new() constructor.
    /// </summary>
    public interface IAccessToken
    {
        DateTime Expiration { get; set; }
        string Token { get; set; }
        /// <summary>
        /// Refresh token
        /// JWT olmayip rastgele bir string olmasi tavsiye ediliyor
        /// </summary>
        string RefreshToken { get; set; }
    }
}
