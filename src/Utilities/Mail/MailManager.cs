/*
 * Sends one email over SMTP with MailKit, using the server, credentials, sender and TLS mode read
 * once from the EmailConfiguration section. SendAsync turns the caller's message into a
 * MimeMessage with an HTML body and any attachments. It then opens a new connection,
 * authenticates, sends and disconnects. No client is kept between calls, and the configured fields
 * do not change after construction.
 */
using MailKit.Net.Smtp;
using MailKit.Security;
using Microsoft.Extensions.Configuration;
using MimeKit;
using MimeKit.Text;

namespace Lorvevia.Core.Utilities.Mail;

public class MailManager : IMailService
{
    private readonly bool _enableStartTls;
    private readonly string _senderEmail;
    private readonly string _senderName;
    private readonly string _smtpPassword;
    private readonly int _smtpPort;
    private readonly string _smtpServer;
    private readonly string _smtpUserName;
    private readonly bool _useSsl;

    public MailManager(IConfiguration configuration)
    {
        _smtpServer = configuration.GetValue<string>("EmailConfiguration:SmtpServer")!;
        // A missing or non-numeric port fails here at construction rather than at the first send;
        // for example "587" parses, while "smtp" or an absent key throws.
        if (!int.TryParse(configuration.GetValue<string>("EmailConfiguration:SmtpPort"), out _smtpPort))
            throw new InvalidCastException("SmtpPort must be an integer");
        _smtpUserName = configuration.GetValue<string>("EmailConfiguration:UserName")!;
        _smtpPassword = configuration.GetValue<string>("EmailConfiguration:Password")!;
        _senderName = configuration.GetValue<string>("EmailConfiguration:SenderName")!;
        _senderEmail = configuration.GetValue<string>("EmailConfiguration:SenderEmail")!;
        // Absent boolean keys read as false, so with neither key set the connection below uses no
        // encryption.
        _useSsl = configuration.GetValue<bool>("EmailConfiguration:UseSsl");
        _enableStartTls = configuration.GetValue<bool>("EmailConfiguration:EnableStartTls");
    }

    public async Task SendAsync(EmailMessage emailMessage)
    {
        var fromAddressList = new List<MailboxAddress>
        {
            new(_senderName, _senderEmail)
        };

        var message = new MimeMessage();
        // To, Cc and Bcc are enumerated directly, so each must be non-null, though any of them may
        // be empty.
        message.To.AddRange(emailMessage.ToAddresses.Select(addr => new MailboxAddress(addr.Name, addr.EmailAddress)));
        message.Cc.AddRange(emailMessage.CcAddresses.Select(addr => new MailboxAddress(addr.Name, addr.EmailAddress)));
        message.Bcc.AddRange(emailMessage.BccAddresses.Select(addr => new MailboxAddress(addr.Name, addr.EmailAddress)));
        message.Importance = emailMessage.Importance;
        message.Priority = emailMessage.Priority;
        message.From.AddRange(fromAddressList);

        message.Subject = emailMessage.Subject;
        message.Body = new TextPart(TextFormat.Html)
        {
            Text = emailMessage.Content
        };

        // The query is lazy, so the lambda that reads message.Body runs only during the foreach
        // below. It therefore sees the body as reassigned by earlier iterations.
        var attachments = emailMessage.Attachments.Select(attachment =>
        {
            var mimePart = new MimePart(attachment.ContentType)
            {
                Content = new MimeContent(attachment.Data),
                ContentDisposition = new ContentDisposition("attachment"),
                ContentTransferEncoding = ContentEncoding.Base64,
                FileName = attachment.Filename
            };
            return mimePart;
        }).Select(mimePart =>
        {
            var multipart = new Multipart("mixed");
            multipart.Add(message.Body);
            multipart.Add(mimePart);
            return multipart;
        });

        // With attachments a1 and a2 the body becomes mixed(mixed(html, a1), a2). With no
        // attachments, the plain HTML part stays as the body.
        foreach (var multipart in attachments) message.Body = multipart;

        using var emailClient = new SmtpClient();
        // SSL on connect wins when both flags are true; StartTls is used only when UseSsl is
        // false.
        if (_useSsl)
            await emailClient.ConnectAsync(_smtpServer, _smtpPort, SecureSocketOptions.SslOnConnect);
        else if (_enableStartTls)
            await emailClient.ConnectAsync(_smtpServer, _smtpPort, SecureSocketOptions.StartTls);
        else
            await emailClient.ConnectAsync(_smtpServer, _smtpPort, SecureSocketOptions.None);

        if (!emailClient.IsConnected) throw new InvalidOperationException("Connection Failed");

        await emailClient.AuthenticateAsync(_smtpUserName, _smtpPassword);
        // This throws only if the connection has dropped after authenticating.
        if (!emailClient.IsConnected) throw new InvalidOperationException("Authentication Failed");

        try
        {
            await emailClient.SendAsync(message);
        }
        catch (Exception ex)
        {
            // The original exception stays as InnerException, and its message is repeated in the
            // outer one.
            throw new InvalidOperationException("Failed to send email: " + ex.Message, ex);
        }

        // This is reached only after a successful send. On any earlier throw, the using
        // declaration disposes the client without a QUIT exchange.
        await emailClient.DisconnectAsync(true);
    }
}
