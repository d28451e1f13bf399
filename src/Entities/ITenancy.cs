/*
 * Marks a type as carrying a settable long tenant identifier.
 */
using Lorvevia.Core.Entities;

namespace Lorvevia.Core.Entities;

public interface ITenancy
{
    long TenantId { get; set; }
}
