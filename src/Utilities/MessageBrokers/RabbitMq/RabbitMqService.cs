/*
 * Opens a RabbitMQ connection from the message broker options, which are read once at
 * construction. It does so only when the configured broker type is RabbitMq.
 */
using Microsoft.Extensions.Options;
using RabbitMQ.Client;
using Lorvevia.Core.Constants;
using Lorvevia.Core.Settings;

namespace Lorvevia.Core.Utilities.MessageBrokers.RabbitMq;

public class RabbitMqService : IRabbitMqService
{
    private readonly MessageBrokerOptions _configuration;

    public RabbitMqService(IOptions<MessageBrokerOptions> options)
    {
        _configuration = options.Value;
    }

    public async Task<IConnection?> CreateChannel()
    {
        // The comparison ignores case, and any other broker type throws before a connection is
        // attempted.
        if (!_configuration.BrokerType.Equals(BrokerTypes.RabbitMq, StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException("Broker type is not RabbitMq");
        }

        var factory = new ConnectionFactory
        {
            UserName = _configuration.RabbitMq.Username,
            Password = _configuration.RabbitMq.Password,
            HostName = _configuration.RabbitMq.Host,
            VirtualHost = _configuration.RabbitMq.VirtualHost
        };

        // Each call opens a new connection and hands it to the caller.
        return await factory.CreateConnectionAsync().ConfigureAwait(false);
    }
}
