namespace Lorvevia.Core.Entities.Events;

/// <summary>
/// Published before the changes are saved.
/// </summary>
public abstract class BeforeSaveEvent : DomainEvent
{
}
