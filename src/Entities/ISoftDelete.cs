/*
 * Adds a nullable DeleteDate timestamp for entities marked as soft-deletable.
 */
using System;

namespace Lorvevia.Core.Entities;

public interface ISoftDelete
{
    DateTime? DeleteDate { get; set; }
}
