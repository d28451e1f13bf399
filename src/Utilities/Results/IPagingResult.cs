/*
 * Describes one page of records with the total record count, page number and page size.
 */
using System.Collections.Generic;

namespace Lorvevia.Core.Utilities.Results
{
    public interface IPagingResult<T>
    {
        List<T> Records { get; set; }
        int TotalCount { get; set; }
        int PageNumber { get; set; }
        int PageSize { get; set; }
    }
}
