/*
 * A page number and size; both stay zero unless the caller sets them.
 */
namespace Lorvevia.Core.Entities.Concrete;

public class PaginationFilter
{
    public int PageNumber { get; set; }
    public int PageSize { get; set; }
}
