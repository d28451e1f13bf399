/*
 * Base entity contract: a read-only domain event collection, unmapped from the database, changed
 * through add, remove and clear methods.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Lorvevia.Core.Entities.Events;

namespace Lorvevia.Core.Entities;

public interface IEntity
{
    [NotMapped]
    IReadOnlyCollection<DomainEvent> DomainEvents { get; }
    void AddDomainEvent(DomainEvent domainEvent);
    void RemoveDomainEvent(DomainEvent domainEvent);
    void ClearDomainEvents();
}
