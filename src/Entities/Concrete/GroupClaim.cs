/*
 * Links a group to a claim by their two id columns.
 */
namespace Lorvevia.Core.Entities.Concrete;

public class GroupClaim : BaseEntity
{
    public long GroupId { get; set; }
    public long ClaimId { get; set; }
}
