/*
 * Abstract base from which concrete integration command message types derive.
 */
using MassTransit;

namespace Lorvevia.Core.Utilities.MessageBrokers.MassTransit;

public abstract class IntegrationCommand : IIntegrationCommand
{
    protected IntegrationCommand()
    {
    }
}
