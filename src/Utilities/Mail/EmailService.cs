/*
 * Builds and sends one email from an EmailMessage. SendAsync sets the recipients, subject,
 * importance and attachments on an email created by the factory, then prepares the template model.
 * A JsonElement model becomes nested ExpandoObjects, and any non-null model gets the UI and API
 * URLs from the settings. TemplateFormat then chooses a plain or HTML body or a Razor, Markdown or
 * Liquid rendering, with the file variants reading from EmailTemplates under the current
 * directory.
 */
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using FluentEmail.Core;
using FluentEmail.Core.Interfaces;
using FluentEmail.Liquid;
using FluentEmail.Razor;
using Microsoft.Extensions.Options;
using MimeKit;
using Lorvevia.Core.DependencyResolvers;
using Lorvevia.Core.Settings;

namespace Lorvevia.Core.Utilities.Mail;

public class EmailService : IEmailService, ITransientService
{
    private readonly IFluentEmailFactory _fluentEmailFactory;
    private readonly IOptions<AppSettings> _appSettings;

    public EmailService(IFluentEmailFactory fluentEmailFactory, IOptions<AppSettings> appSettings)
    {
        _fluentEmailFactory = fluentEmailFactory;
        _appSettings = appSettings;
    }

    public async Task SendAsync(EmailMessage emailMessage, CancellationToken cancellationToken = default)
    {
        var appSettings = _appSettings.Value;

        // Each send starts from a new email instance obtained from the factory.
        var email = _fluentEmailFactory.Create().To(emailMessage.ToAddresses)
            .CC(emailMessage.CcAddresses)
            .BCC(emailMessage.BccAddresses)
            .Subject(emailMessage.Subject);

        // Normal importance matches no case, so only Low and High change the email's priority.
        switch (emailMessage.Importance)
        {
            case MessageImportance.Low:
                email.LowPriority();
                break;
            case MessageImportance.High:
                email.HighPriority();
                break;
        }

        // A null or empty attachment list skips the attach call.
        if (emailMessage.Attachments is { Count: > 0 })
        {
            email.Attach(emailMessage.Attachments);
        }

        dynamic? model;
        // A JsonElement model, as produced when JSON is deserialized into object, is converted so
        // that the dynamic assignments below and the template member lookups work.
        if (emailMessage.Model is JsonElement jsonElement)
        {
            model = ConvertJsonElementToExpando(jsonElement);
        }
        else
        {
            model = emailMessage.Model;
        }
        
        // These assignments bind at runtime, so a model without settable UiUrl and ApiUrl members
        // throws. The ExpandoObject from the conversion always accepts them.
        if (model != null)
        {
            model.UiUrl = appSettings.UiUrl;
            model.ApiUrl = appSettings.ApiUrl;
        }
        
        // Plain and Html use Content directly and ignore the model.
        switch (emailMessage.TemplateFormat)
        {
            case EmailTemplateFormat.Plain:
                email.Body(emailMessage.Content);
                break;
            case EmailTemplateFormat.Html:
                email.Body(emailMessage.Content, isHtml: true);
                break;
            case EmailTemplateFormat.Razor:
                email.UsingTemplateEngine(new RazorRenderer());
                email.UsingTemplate(emailMessage.Content, model);
                break;
            // TemplateFile is joined to the EmailTemplates folder and loaded with a fixed tr-TR
            // culture.
            case EmailTemplateFormat.RazorFile:
                email.UsingTemplateEngine(new RazorRenderer(Path.Combine(Directory.GetCurrentDirectory(), "EmailTemplates")));
                email.UsingCultureTemplateFromFile(Path.Combine(Directory.GetCurrentDirectory(), "EmailTemplates", emailMessage.TemplateFile), model, new CultureInfo("tr-TR", false));
                break;
            case EmailTemplateFormat.Markdown:
                email.UsingTemplateEngine(new MarkdownRenderer());
                email.UsingTemplate(emailMessage.Content, model);
                break;
            case EmailTemplateFormat.MarkdownFile:
                email.UsingTemplateEngine(new MarkdownRenderer());
                email.UsingCultureTemplateFromFile(Path.Combine(Directory.GetCurrentDirectory(), "EmailTemplates", emailMessage.TemplateFile), model, new CultureInfo("tr-TR", false));
                break;
            case EmailTemplateFormat.Liquid:
                email.UsingTemplateEngine(new LiquidRenderer(Options.Create(new LiquidRendererOptions())));
                email.UsingTemplate(emailMessage.Content, model);
                break;
            case EmailTemplateFormat.LiquidFile:
                email.UsingTemplateEngine(new LiquidRenderer(Options.Create(new LiquidRendererOptions())));
                email.UsingCultureTemplateFromFile(Path.Combine(Directory.GetCurrentDirectory(), "EmailTemplates", emailMessage.TemplateFile), model, new CultureInfo("tr-TR", false));
                break;
            default:
                // An undefined enum value, such as a cast integer, throws here before anything is
                // sent.
                throw new ArgumentOutOfRangeException(nameof(emailMessage), emailMessage.TemplateFormat, null);
        }

        await email.SendAsync(cancellationToken).ConfigureAwait(false);
    }
    
    /// <summary>
    /// Any non-object element yields an empty ExpandoObject rather than an error. Null property
    /// values are stored as empty strings.
    /// </summary>
    private static dynamic ConvertJsonElementToExpando(JsonElement element)
    {
        dynamic expando = new ExpandoObject();
        var expandoDict = (IDictionary<string, object>)expando;

        if (element.ValueKind != JsonValueKind.Object)
            return expando;

        foreach (var property in element.EnumerateObject())
        {
            expandoDict[property.Name] = ConvertJsonElement(property.Value) ?? string.Empty;
        }
        
        return expando;
    }
    
    /// <summary>
    /// Numbers try Int64, then double, then decimal, so 42 becomes long 42 and 1.5 becomes double
    /// 1.5. Array items are converted recursively, but a null item inside an array stays null.
    /// </summary>
    private static object? ConvertJsonElement(JsonElement element)
    {
        return element.ValueKind switch
        {
            JsonValueKind.Object => ConvertJsonElementToExpando(element),
            JsonValueKind.Array => element.EnumerateArray().Select(ConvertJsonElement).ToList(),
            JsonValueKind.String => element.GetString(),
            JsonValueKind.Number => element.TryGetInt64(out long l) ? l : element.TryGetDouble(out double d) ? (object)d : element.GetDecimal(),
            JsonValueKind.True or JsonValueKind.False => element.GetBoolean(),
            _ => null
        };
    }
}
