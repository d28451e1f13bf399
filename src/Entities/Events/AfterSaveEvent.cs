namespace Lorvevia.Core.Entities.Events;

/// <summary>
/// Published after the changes are saved. Entity is the instance that raised it, by which its
/// property changes are found.
/// </summary>
public abstract class AfterSaveEvent : DomainEvent, IDomainEventEntity
{
    protected AfterSaveEvent(IEntity entity)
    {
        Entity = entity;
    }

    public IEntity Entity { get; }
}
