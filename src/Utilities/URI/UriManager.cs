/*
 * Builds an absolute paging URI by joining the base address and route, then appending the filter's
 * page number and page size as query parameters.
 */
using Microsoft.AspNetCore.WebUtilities;
using Lorvevia.Core.Entities.Concrete;
using System;
using System.Globalization;

namespace Lorvevia.Core.Utilities.URI;
public class UriManager : IUriService
{
    private readonly string _baseUri;

    public UriManager(string baseUri) => _baseUri = baseUri;

    public Uri GeneratePageRequestUri(PaginationFilter filter, string route)
    {
        // Base and route are joined by plain concatenation with no slash added; invariant culture
        // keeps the numbers locale-neutral, so page 2, size 10 yields "?pageNumber=2&pageSize=10".
        return new Uri(QueryHelpers.AddQueryString(QueryHelpers.AddQueryString(new Uri(_baseUri + route).ToString(), "pageNumber", filter.PageNumber.ToString(CultureInfo.InvariantCulture)), "pageSize", filter.PageSize.ToString(CultureInfo.InvariantCulture)));
    }
}
