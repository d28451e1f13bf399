/*
 * String constants naming Kafka authentication mechanisms. Each value equals its member name, so
 * text read from configuration matches directly.
 */
namespace Lorvevia.Core.Constants;

public abstract class KafkaAuthMechanisms
{
    public const string None = "None";
    public const string Plain = "Plain";
    public const string ScramSha256 = "ScramSha256";
    public const string ScramSha512 = "ScramSha512";
    public const string SaslOauthbearer = "SaslOauthbearer";
    public const string GssApi = "GssApi";
}
