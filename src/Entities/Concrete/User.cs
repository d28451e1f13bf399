/*
 * A user entity that has only the members it inherits from BaseEntity.
 */
namespace Lorvevia.Core.Entities.Concrete;

public class User : BaseEntity
{
}
