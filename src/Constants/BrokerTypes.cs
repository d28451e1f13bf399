/*
 * Names message broker kinds as string constants; the abstract class only groups them and cannot
 * be instantiated.
 */
namespace Lorvevia.Core.Constants;

public abstract class BrokerTypes
{
    public const string None = "None";
    public const string RabbitMq = "RabbitMq";
    public const string Kafka = "Kafka";
    public const string ActiveMq = "ActiveMq";
    public const string AmazonSqs = "AmazonSqs";
}
