/*
 * Declares a single asynchronous operation that sends an email message.
 */
namespace Lorvevia.Core.Utilities.Mail;

public interface IMailService
{
    Task SendAsync(EmailMessage emailMessage);
}
