using Lorvevia.Core.Entities.Concrete;
using System;

namespace Lorvevia.Core.Utilities.URI;

/// <summary>
/// Service for generating URIs with pagination parameters.
/// </summary>
public interface IUriService
{
    /// <summary>
    /// Generates a URI with pagination parameters for the specified route.
    /// </summary>
    /// <param name="filter">Pagination filter containing page number and page size</param>
    /// <param name="route">Base route/URL</param>
    /// <returns>URI with pagination query parameters</returns>
    Uri GeneratePageRequestUri(PaginationFilter filter, string route);
}
