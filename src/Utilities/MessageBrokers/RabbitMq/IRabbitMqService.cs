/*
 * Declares one asynchronous member that yields a RabbitMQ connection.
 */
using RabbitMQ.Client;

namespace Lorvevia.Core.Utilities.MessageBrokers.RabbitMq;

public interface IRabbitMqService
{
    Task<IConnection> CreateChannel();
}
