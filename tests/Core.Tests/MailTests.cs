/*
 * Sends real mail over SMTP and checks what the sink wrote to disk. MailManager is driven directly
 * from an in-memory configuration, while IEmailService comes from the test service provider and
 * renders each template format before sending. Every message gets a unique subject, and Received
 * polls the sink's folder for a file with that subject. This lets each test find its own messages
 * among files left by other sends.
 */
using System.Text;
using System.Text.Json;
using FluentEmail.Core.Models;
using Lorvevia.Core.Utilities.Mail;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using MimeKit;
using Xunit;

namespace Lorvevia.Core.Tests;

/// <summary>
/// Sends to postfix's smtp-sink on SMTP_SINK_PORT, which writes each message to a file under
/// SMTP_SINK_DIR (both as .ci/run starts it), and reads the message back from that file.
/// </summary>
public class MailTests
{
    /// <summary>
    /// Each setting falls back to a fixed value when its environment variable is unset.
    /// </summary>
    private static readonly string Port = Environment.GetEnvironmentVariable("SMTP_SINK_PORT") ?? "2525";
    private static readonly string Folder = Environment.GetEnvironmentVariable("SMTP_SINK_DIR") ?? "/tmp/core-smtp-sink";

    /// <summary>
    /// These are values for an in-memory configuration. The AppSettings URLs are the ones the
    /// rendered templates are expected to show as UiUrl and ApiUrl.
    /// </summary>
    private static Dictionary<string, string> Settings() => new()
    {
        ["EmailConfiguration:SmtpServer"] = "localhost",
        ["EmailConfiguration:SmtpPort"] = Port,
        ["EmailConfiguration:UserName"] = "mailer",
        ["EmailConfiguration:Password"] = "secret",
        ["EmailConfiguration:SenderName"] = "Back end",
        ["EmailConfiguration:SenderEmail"] = "noreply@example.com",
        ["AppSettings:UiUrl"] = "https://ui.example.com",
        ["AppSettings:ApiUrl"] = "https://api.example.com"
    };

    /// <summary>
    /// Each pass loads every file in the folder and returns the first one whose subject matches. 50
    /// passes with 100 ms pauses give the sink about five seconds before a TimeoutException.
    /// </summary>
    private static async Task<MimeMessage> Received(string subject)
    {
        for (var attempt = 0; attempt < 50; attempt++)
        {
            foreach (var file in Directory.GetFiles(Folder))
            {
                var message = await MimeMessage.LoadAsync(file);
                if (message.Subject == subject)
                    return message;
            }
            await Task.Delay(100);
        }
        throw new TimeoutException($"No message with the subject {subject} reached {Folder}.");
    }

    /// <summary>
    /// The format name plus a Guid makes each subject unique, which is how Received tells the
    /// messages apart.
    /// </summary>
    private static EmailMessage Message(EmailTemplateFormat format, string content, object model = null) => new()
    {
        Subject = $"{format} {Guid.NewGuid()}",
        Content = content,
        Model = model,
        TemplateFormat = format,
        ToAddresses = [new Address("ada@example.com", "Ada")]
    };

    [Fact]
    public async Task Mail_manager_sends_to_cc_and_bcc_with_an_attachment_and_priority()
    {
        var message = Message(EmailTemplateFormat.Html, "<p>Report attached</p>");
        message.CcAddresses.Add(new Address("bob@example.com", "Bob"));
        message.BccAddresses.Add(new Address("eve@example.com"));
        message.Attachments.Add(new Attachment { Filename = "report.csv", ContentType = "text/csv", Data = new MemoryStream(Encoding.UTF8.GetBytes("a,b\n1,2\n")) });
        message.Importance = MessageImportance.High;
        message.Priority = MessagePriority.Urgent;

        // The relay is given the sink's host and port, and MailManager is pointed at the relay's
        // own port instead of the sink's.
        using var relay = new SmtpAuthRelay("localhost", int.Parse(Port));
        var settings = Settings();
        settings["EmailConfiguration:SmtpPort"] = relay.Port.ToString();
        // Settings returns a new dictionary on each call, so changing the port here affects only
        // this send.
        await new MailManager(new ConfigurationBuilder().AddInMemoryCollection(settings).Build()).SendAsync(message);

        var received = await Received(message.Subject);
        Assert.Equal("\"Back end\" <noreply@example.com>", received.From.ToString());
        Assert.Equal("bob@example.com", received.Cc.Mailboxes.Single().Address);
        // The X-Rcpt-Args headers list the To, Cc and Bcc addresses in that order. The Bcc address
        // is absent from the Cc header but still appears among the recipients.
        Assert.Equal(new[] { "<ada@example.com>", "<bob@example.com>", "<eve@example.com>" },
            received.Headers.Where(h => h.Field == "X-Rcpt-Args").Select(h => h.Value.Trim()));
        Assert.Equal(MessageImportance.High, received.Importance);
        Assert.Equal(MessagePriority.Urgent, received.Priority);
        Assert.Contains("Report attached", received.HtmlBody);
        var attachment = (MimePart)Assert.Single(received.Attachments);
        Assert.Equal("report.csv", attachment.FileName);
        using var content = new MemoryStream();
        // DecodeTo undoes the attachment's transfer encoding, so the bytes can be compared with
        // the original CSV text.
        attachment.Content.DecodeTo(content);
        Assert.Equal("a,b\n1,2\n", Encoding.UTF8.GetString(content.ToArray()));
    }

    [Fact]
    public async Task Email_service_renders_each_template_format_with_the_links_added_to_the_model()
    {
        using var provider = TestServices.Build(Settings());
        var emails = provider.GetRequiredService<IEmailService>();
        // The model is a JsonElement. The templates read Name and Items from it, and UiUrl and
        // ApiUrl, which it lacks, are expected to be added from the AppSettings values.
        var model = JsonDocument.Parse("""{"Name":"Ada","Items":[1,2],"Manager":null}""").RootElement;
        // The template files are written under the current directory's EmailTemplates folder
        // before any send, and welcome.liquid gets a tr-TR variant next to it.
        Directory.CreateDirectory(Path.Combine(Directory.GetCurrentDirectory(), "EmailTemplates"));
        await File.WriteAllTextAsync(Path.Combine(Directory.GetCurrentDirectory(), "EmailTemplates", "welcome.cshtml"), "<p>Welcome @Model.Name</p>");
        await File.WriteAllTextAsync(Path.Combine(Directory.GetCurrentDirectory(), "EmailTemplates", "welcome.md"), "Welcome *@Model.Name*");
        await File.WriteAllTextAsync(Path.Combine(Directory.GetCurrentDirectory(), "EmailTemplates", "welcome.liquid"), "<p>Welcome {{ Name }}</p>");
        await File.WriteAllTextAsync(Path.Combine(Directory.GetCurrentDirectory(), "EmailTemplates", "welcome.tr-TR.liquid"), "<p>Hoş geldin {{ Name }}</p>");

        var plain = Message(EmailTemplateFormat.Plain, "Plain & simple");
        var html = Message(EmailTemplateFormat.Html, "<b>bold</b>");
        // Items holds two numbers, so its Count renders as 2.
        var razor = Message(EmailTemplateFormat.Razor, "<p>Hello @Model.Name, @Model.Items.Count items, sign in at @Model.UiUrl</p>", model);
        razor.Importance = MessageImportance.High;
        razor.Attachments.Add(new Attachment { Filename = "notes.txt", ContentType = "text/plain", Data = new MemoryStream(Encoding.UTF8.GetBytes("notes")) });
        var razorFile = Message(EmailTemplateFormat.RazorFile, null, model);
        razorFile.TemplateFile = "welcome.cshtml";
        var markdown = Message(EmailTemplateFormat.Markdown, "# Hello @Model.Name\n\nSee @Model.ApiUrl", model);
        var markdownFile = Message(EmailTemplateFormat.MarkdownFile, null, model);
        markdownFile.TemplateFile = "welcome.md";
        var liquid = Message(EmailTemplateFormat.Liquid, "<p>Hi {{ Name }}, open {{ UiUrl }}</p>", model);
        // Only this message is addressed to Bob, so a single Bob recipient in the received mail
        // shows that the earlier To addresses were not added.
        liquid.ToAddresses = [new Address("bob@example.com", "Bob")];
        var liquidFile = Message(EmailTemplateFormat.LiquidFile, null, model);
        liquidFile.TemplateFile = "welcome.liquid";

        foreach (var message in new[] { plain, html, razor, razorFile, markdown, markdownFile, liquid, liquidFile })
            await emails.SendAsync(message);

        Assert.Equal("Plain & simple", (await Received(plain.Subject)).TextBody.Trim());
        Assert.Equal("<b>bold</b>", (await Received(html.Subject)).HtmlBody.Trim());
        var razorMail = await Received(razor.Subject);
        Assert.Equal("<p>Hello Ada, 2 items, sign in at https://ui.example.com</p>", razorMail.HtmlBody.Trim());
        Assert.Equal(MessageImportance.High, razorMail.Importance);
        Assert.Equal("notes.txt", ((MimePart)Assert.Single(razorMail.Attachments)).FileName);
        Assert.Equal("<p>Welcome Ada</p>", (await Received(razorFile.Subject)).HtmlBody.Trim());
        // The Markdown heading and paragraph are expected as HTML, with the model values already
        // filled in.
        Assert.Equal("<h1>Hello Ada</h1>\n<p>See https://api.example.com</p>", (await Received(markdown.Subject)).HtmlBody.Trim());
        Assert.Equal("<p>Welcome <em>Ada</em></p>", (await Received(markdownFile.Subject)).HtmlBody.Trim());
        var liquidMail = await Received(liquid.Subject);
        Assert.Equal("<p>Hi Ada, open https://ui.example.com</p>", liquidMail.HtmlBody.Trim());
        // Each send starts a new message: the earlier sends' recipients, importance and attachment stay with them.
        Assert.Equal("bob@example.com", liquidMail.To.Mailboxes.Single().Address);
        Assert.Equal(MessageImportance.Normal, liquidMail.Importance);
        Assert.Empty(liquidMail.Attachments);
        // The expected body is the text of the tr-TR variant, not that of welcome.liquid itself.
        Assert.Equal("<p>Hoş geldin Ada</p>", (await Received(liquidFile.Subject)).HtmlBody.Trim());
    }
}
