/*
 * Exposes, through a read-only property, the IEntity that an event-related object carries.
 */
namespace Lorvevia.Core.Entities.Events;

public interface IDomainEventEntity
{
    IEntity Entity { get; }
}
