/*
 * Contract for consuming RabbitMQ messages. ReadMessagesAsync takes queue, exchange and binding
 * settings plus a delivery handler, and returns the connection and channel it opened. The caller
 * then passes that channel and a delivery tag to BasicAckAsync or BasicNackAsync.
 */
using RabbitMQ.Client.Events;
using RabbitMQ.Client;
using System.Threading.Channels;

namespace Lorvevia.Core.Utilities.MessageBrokers.RabbitMq;

public interface IConsumerService
{
    Task<Tuple<IConnection, IChannel>> ReadMessagesAsync(
        string queueName,
        string exchange,
        string exchangeType,
        string routingKey,
        bool durable,
        bool exclusive,
        bool autoDelete,
        AsyncEventHandler<BasicDeliverEventArgs> consumeEvent,
        ushort prefetchCount = 0,
        Dictionary<string, object> arguments = null
    );

    Task BasicAckAsync(IChannel model, ulong deliveryTag, bool multiple);

    Task BasicNackAsync(IChannel model, ulong deliveryTag, bool multiple);
}
