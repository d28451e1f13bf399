/*
 * Sends messages to a named queue, or publishes them by type, through MassTransit using the
 * endpoint providers injected at construction.
 */
using MassTransit;

namespace Lorvevia.Core.Utilities.MessageBrokers.MassTransit;

public class MessageBrokerHelper : IMessageBrokerHelper
{
    private readonly ISendEndpointProvider _sendEndpointProvider;
    private readonly IPublishEndpoint _publishEndpoint;

    public MessageBrokerHelper(ISendEndpointProvider sendEndpointProvider, IPublishEndpoint publishEndpoint)
    {
        _sendEndpointProvider = sendEndpointProvider;
        _publishEndpoint = publishEndpoint;
    }

    public async Task SendMessageAsync<T>(string queue, T message, CancellationToken? token = default!)
    {
        if (string.IsNullOrWhiteSpace(queue))
        {
            // An empty or whitespace queue name is rejected here, before any endpoint is resolved.
            throw new ArgumentNullException(nameof(queue));
        }

        // Uses the short queue address form, so the queue name orders becomes the URI
        // queue:orders.
        var queueRef = await _sendEndpointProvider.GetSendEndpoint(new Uri($"queue:{queue}")).ConfigureAwait(false);
        // A null token falls back to CancellationToken.None.
        await queueRef.Send(message, token ?? CancellationToken.None).ConfigureAwait(false);
    }

    public async Task PublishMessageAsync<T>(T message, CancellationToken? token = default!)
    {
        await _publishEndpoint.Publish(message, token ?? CancellationToken.None).ConfigureAwait(false);
    }
}
