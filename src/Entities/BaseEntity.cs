/*
 * Closes the generic entity base over long, so its Id is a long.
 */
namespace Lorvevia.Core.Entities;

public class BaseEntity : BaseEntity<long>
{

}
