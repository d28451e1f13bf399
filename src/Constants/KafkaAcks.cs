/*
 * String constants naming Kafka producer acknowledgement levels: All, Leader, None.
 */
namespace Lorvevia.Core.Constants;

public abstract class KafkaAcks
{
    public const string All = "All";
    public const string Leader = "Leader";
    public const string None = "None";
}
