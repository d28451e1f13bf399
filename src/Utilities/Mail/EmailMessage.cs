/*
 * Describes one outgoing email: recipients, subject, body or template with its model, attachments
 * and importance, as read by EmailService.SendAsync.
 */
using FluentEmail.Core.Models;
using MimeKit;

namespace Lorvevia.Core.Utilities.Mail;

public class EmailMessage
{
    public string Subject { get; set; }
    public string Content { get; set; }
    public string TemplateFile { get; set; }
    public object Model { get; set; }
    /// <summary>
    /// Selects whether Content is sent as a body or rendered as a template, or whether TemplateFile
    /// names a template file.
    /// </summary>
    public EmailTemplateFormat TemplateFormat { get; set; }
    public List<Address> ToAddresses { get; set; } = new List<Address>();
    public List<Address> CcAddresses { get; set; } = new List<Address>();
    public List<Address> BccAddresses { get; set; } = new List<Address>();
    public List<Attachment> Attachments { get; set; } = new List<Attachment>();
    public MessageImportance Importance { get; set; } = MessageImportance.Normal;
    public MessagePriority Priority { get; set; } = MessagePriority.Normal;
}
