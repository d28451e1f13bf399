/*
 * Links a tenant to a sector by their two id columns.
 */
namespace Lorvevia.Core.Entities.Concrete;

public class TenantSector : BaseEntity
{
    public long TenantId { get; set; }
    public long SectorId { get; set; }
}
