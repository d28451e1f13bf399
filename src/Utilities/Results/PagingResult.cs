using System.Collections.Generic;

namespace Lorvevia.Core.Utilities.Results
{
    /// <summary>
    /// One page of records with the total count of the query it was taken from.
    /// </summary>
    public class PagingResult<T> : IPagingResult<T>
    {
        public PagingResult(List<T> records, int totalCount, int pageNumber, int pageSize)
        {
            Records = records;
            TotalCount = totalCount;
            PageNumber = pageNumber;
            PageSize = pageSize;
        }

        public List<T> Records { get; set; }
        public int TotalCount { get; set; }
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
    }
}
