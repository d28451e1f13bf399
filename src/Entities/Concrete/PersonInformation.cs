using Microsoft.EntityFrameworkCore;

namespace Lorvevia.Core.Entities.Concrete;

/// <summary>
/// Contact details of a person, stored in the columns of the entity that owns it.
/// </summary>
[Owned]
public class PersonInformation
{
    public string? FullName { get; set; }
    public string? Email { get; set; }
    public string? Phone { get; set; }
}
