using RabbitMQ.Client;
using RabbitMQ.Client.Events;

namespace Lorvevia.Core.Utilities.MessageBrokers.RabbitMq;

/// <summary>
/// Subscribes a handler to a queue and lets it ack or nack deliveries on the channel returned with
/// them.
/// </summary>
public class ConsumerService : IConsumerService
{
    private readonly IRabbitMqService _rabbitMqService;

    public ConsumerService(IRabbitMqService rabbitMqService)
    {
        _rabbitMqService = rabbitMqService;
    }

    /// <summary>
    /// The caller owns the returned connection and channel and should close them with DisposeAsync;
    /// the handler stays subscribed while the channel is open.
    /// </summary>
    public async Task<Tuple<IConnection, IChannel>> ReadMessagesAsync(string queueName, string exchange, string exchangeType, string routingKey, bool durable, bool exclusive, bool autoDelete, AsyncEventHandler<BasicDeliverEventArgs> consumeEvent, ushort prefetchCount = 0, Dictionary<string, object>? arguments = null)
    {
        //the connection abstraction that hides sockets, handshaking and authentication behind a simple interface
        // It allows to be created by the channel factory
        var connection = await _rabbitMqService.CreateChannel().ConfigureAwait(false);

        IChannel? model = null;
        try
        {
            /**
             * Represents the environment where messages are routed. Whilst a connection handles communicating with the
             * messaging server, a channel allows an application to create connections on the messaging server.
             * Communication via the channel is aynscronous so communication is non-blocking and multiple requests can be sent
             * without waiting for any responses. This being the case, the responses may need to be handled in a different order
             * to that in which they were sent. This is handled through the channel model.
             */
            model = await connection.CreateChannelAsync().ConfigureAwait(false);


            /**
             * Declares a queue to send the message to, if it doesn't already exist.
             *
             * parameter: queue - The name of the queue
             * parameter: durable - true if we are declaring a durable queue (the queue will survive a server restart)
             * parameter: exclusive - true if we are declaring an exclusive queue (restricted to this connection)
             * parameter: autoDelete - true if we are declaring an autodelete queue (server will delete it when no longer in use)
             * parameter: arguments - other properties (construction arguments) for the queue
             */

            await model.QueueDeclareAsync(queue: queueName, durable: durable, exclusive: exclusive, autoDelete: autoDelete, arguments: arguments).ConfigureAwait(false);
            /**
             * Declares an exchange on messaging server and binds an exchange to a queue
             *
             * Exchanges provide greater flexibility in routing messages to produce m:n relationships between producers and consumers.
             * Messages are published to an exchange, via a binding to a queue which lets the artchitecture know where to
             * send the message. At the point of production, a routing key is attached to the exchange which is used to
             * determine sequence. With the routing key, it ensures the correct sequence of consumption mantaining
             * the strict ordering from the FIFO Queue.
             */
            await model.ExchangeDeclareAsync(exchange: exchange, type: exchangeType, durable: true, arguments: null).ConfigureAwait(false);
            // The same arguments given to the queue declaration are passed to the binding.
            await model.QueueBindAsync(queue: queueName, exchange: exchange, routingKey: routingKey, arguments).ConfigureAwait(false);
            /**
             * Sets the "basic.qos" method for a RabbitMQ channel to control prefetching and quality of service
             * for message delivery, mainly influencing how messages are pre-fetched by the client application
             * and how many unacknowledged messages the broker will send to a specific consumer
             */
            await model.BasicQosAsync(0, prefetchCount, false).ConfigureAwait(false);


            var consumer = new AsyncEventingBasicConsumer(model);
            // The handler is attached before BasicConsumeAsync, so it exists before any delivery can
            // arrive.
            consumer.ReceivedAsync += consumeEvent;

            // autoAck is false, so each delivery stays unacknowledged until BasicAckAsync or
            // BasicNackAsync is called. With the default prefetchCount of 0, basic.qos sets no limit
            // on unacknowledged deliveries.
            await model.BasicConsumeAsync(queueName, false, consumer).ConfigureAwait(false);
        }
        catch
        {
            // A declare or bind that the broker refuses closes what this call opened, as the
            // caller never receives it.
            if (model != null)
                await model.DisposeAsync().ConfigureAwait(false);
            await connection.DisposeAsync().ConfigureAwait(false);
            throw;
        }

        return Tuple.Create(connection, model);
    }

    public async Task BasicAckAsync(IChannel model, ulong deliveryTag, bool multiple)
    {
        await model.BasicAckAsync(deliveryTag, multiple).ConfigureAwait(false);
    }

    public async Task BasicNackAsync(IChannel model, ulong deliveryTag, bool multiple)
    {
        // requeue is true, so a rejected message goes back on the queue and can be delivered
        // again, possibly repeatedly.
        await model.BasicNackAsync(deliveryTag, multiple, true).ConfigureAwait(false);
    }

    /// <summary>
    /// The channel is closed before its connection. Each close runs only if that side is still
    /// open, so a second call, or a call after the broker dropped the link, closes nothing.
    /// </summary>
    public static async Task DisposeAsync(IConnection connection, IChannel model)
    {
        if (model.IsOpen)
        {
            await model.CloseAsync().ConfigureAwait(false);
        }
        if (connection.IsOpen)
        {
            await connection.CloseAsync().ConfigureAwait(false);
        }
    }
}
