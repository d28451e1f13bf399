namespace Lorvevia.Core.Utilities.MessageBrokers.MassTransit;

/// <summary>
/// Marks a command that one service sends to another through the message broker.
/// </summary>
public interface IIntegrationCommand
{
}
