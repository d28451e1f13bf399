/*
 * Holds one attachment's file name, raw bytes and MIME content type.
 */
namespace Lorvevia.Core.Utilities.Mail;

public class EmailAttachment
{
    public string FileName { get; set; }
    public byte[] Content { get; set; }
    public string ContentType { get; set; }
}
