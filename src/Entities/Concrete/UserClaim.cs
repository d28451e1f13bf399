/*
 * Links a user to a claim by their two id columns.
 */
namespace Lorvevia.Core.Entities.Concrete;

public class UserClaim : BaseEntity
{
    public long UserId { get; set; }
    public long ClaimId { get; set; }
}
