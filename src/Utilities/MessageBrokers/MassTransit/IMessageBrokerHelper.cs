/*
 * Contract for MassTransit messaging: send a message to a named queue, or publish it without
 * naming one, with optional cancellation.
 */
using System.Threading.Tasks;

namespace Lorvevia.Core.Utilities.MessageBrokers.MassTransit
{
    public interface IMessageBrokerHelper
    {
        Task SendMessageAsync<T>(string queue, T message, CancellationToken? token = null);
        Task PublishMessageAsync<T>(T message, CancellationToken? token = null);
    }
}
