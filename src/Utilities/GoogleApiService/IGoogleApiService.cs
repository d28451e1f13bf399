/*
 * Declares async captcha validation from an action, a token and the client IP.
 */
namespace Lorvevia.Core.Utilities.GoogleApiService;

public interface IGoogleApiService
{
    Task ValidateCaptcha(string action, string token, string ipAddress);
}
