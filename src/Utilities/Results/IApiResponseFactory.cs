using System.Collections.Generic;

namespace Lorvevia.Core.Utilities.Results
{
    /// <summary>
    /// Status codes default to 200 for success and 500 for errors unless given.
    /// </summary>
    public interface IApiResponseFactory
    {
        /// <summary>
        /// IApiResponse akışı için success result
        /// </summary>
        ApiResponse<T> CreateSuccessResponse<T>(T data, string message = null, int statusCode = 200);
        /// <summary>
        /// IApiResponse akışı için error result
        /// </summary>
        ApiResponse<T> CreateErrorResponse<T>(string message, List<string> errors = null, int statusCode = 500);
    }
}
