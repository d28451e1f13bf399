using Lorvevia.Core.Entities.Concrete;

namespace Lorvevia.Core.Entities.Dtos;

/// <summary>
/// A page request with its filters and sorts, as dynamic LINQ strings or descriptor lists.
/// </summary>
public class PaginationRequest
{
    public int PageNumber { get; set; } = 1;
    public int PageSize { get; set; }
    public string? LinqFilterString { get; set; }
    public string? LinqSortString { get; set; }
    public List<FilterDescriptor>? Filters { get; set; }
    public List<OrderDescriptor>? Sorts { get; set; }
}
