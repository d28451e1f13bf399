/*
 * Collects domain events on an entity through add, remove and clear, and exposes them only as a
 * read-only view.
 */
using Lorvevia.Core.Entities.Events;
using System.Text.Json.Serialization;

namespace Lorvevia.Core.Entities;

public class BaseEntityWithoutKey
{
    private readonly List<DomainEvent> _domainEvents = new();

    /// <summary>
    /// Excluded from JSON output and from the database mapping, so events live only in memory.
    /// </summary>
    [JsonIgnore]
    [System.ComponentModel.DataAnnotations.Schema.NotMapped]
    public IReadOnlyCollection<DomainEvent> DomainEvents => _domainEvents.AsReadOnly();

    public void AddDomainEvent(DomainEvent domainEvent)
    {
        _domainEvents.Add(domainEvent);
    }

    public void RemoveDomainEvent(DomainEvent domainEvent)
    {
        _domainEvents.Remove(domainEvent);
    }

    public void ClearDomainEvents()
    {
        _domainEvents.Clear();
    }
}
