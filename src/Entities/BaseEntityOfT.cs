/*
 * Adds a primary-key Id of any type T to the entity base that carries domain events.
 */
using System.ComponentModel.DataAnnotations;

namespace Lorvevia.Core.Entities;

public class BaseEntity<T> : BaseEntityWithoutKey, IEntity
{
    [Key]
    public virtual T Id { get; set; }
}
