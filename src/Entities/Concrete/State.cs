/*
 * A state entity that refers to its country through CountryId.
 */
namespace Lorvevia.Core.Entities.Concrete;

public class State : BaseEntity
{
    public long CountryId { get; set; }
}
