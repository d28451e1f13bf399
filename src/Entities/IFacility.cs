/*
 * Marks a type as carrying a settable long organization identifier.
 */
using Lorvevia.Core.Entities;

namespace Lorvevia.Core.Entities;

public interface IFacility
{
    long OrganizationId { get; set; }
}
