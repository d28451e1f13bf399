using MediatR;

namespace Lorvevia.Core.Entities.Events;

/// <summary>
/// An event an entity raises; it is published through MediatR when the entity is saved.
/// </summary>
public abstract class DomainEvent : INotification
{
}
