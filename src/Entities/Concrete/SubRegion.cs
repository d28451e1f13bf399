/*
 * A sub-region entity that refers to its region through RegionId.
 */
namespace Lorvevia.Core.Entities.Concrete;

public class SubRegion : BaseEntity
{
    public long RegionId { get; set; }
}
