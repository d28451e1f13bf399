/*
 * String constants naming Kafka security protocols.
 */
namespace Lorvevia.Core.Constants;

public abstract class KafkaSecurityProtocols
{
    /// <summary>
    /// The value is "Plain", not the member's name.
    /// </summary>
    public const string PlainText = "Plain";
    public const string Ssl = "Ssl";
    public const string SaslSsl = "SaslSsl";
    public const string SaslPlaintext = "SaslPlaintext";
}
