/*
 * Links a user to a group through its UserId and GroupId columns.
 */
namespace Lorvevia.Core.Entities.Concrete;

public class UserGroup : BaseEntity
{
    public long UserId { get; set; }
    public long GroupId { get; set; }
}
