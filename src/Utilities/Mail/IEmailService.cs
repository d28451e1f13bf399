using System.Threading;
using System.Threading.Tasks;

namespace Lorvevia.Core.Utilities.Mail;

/// <summary>
/// Template kinds. Razor, Markdown and Liquid each have a File variant; Plain and Html do not.
/// </summary>
public enum EmailTemplateFormat
{
    Plain,
    Html,
    Razor,
    RazorFile,
    Markdown,
    MarkdownFile,
    Liquid,
    LiquidFile,
}

public interface IEmailService
{
    /// <summary>
    /// Sends the email message
    /// </summary>
    /// <param name="emailMessage">The email message to send</param>
    Task SendAsync(EmailMessage emailMessage, CancellationToken cancellationToken = default);
}
