/*
 * A tenant entity that adds nothing to BaseEntity; the example app seeds one.
 */
namespace Lorvevia.Core.Entities.Concrete;

public class Tenant : BaseEntity
{
}
