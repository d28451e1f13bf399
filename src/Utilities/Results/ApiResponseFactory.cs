/*
 * Builds reply envelopes as a singleton: success ones carry the data and default to status 200,
 * and error ones carry a message and errors, default to 500 and leave Data at its default.
 */
using System.Collections.Generic;
using Lorvevia.Core.DependencyResolvers;

namespace Lorvevia.Core.Utilities.Results
{
    public class ApiResponseFactory : IApiResponseFactory, ISingletonService
    {
        public ApiResponse<T> CreateSuccessResponse<T>(T data, string message = null, int statusCode = 200)
        {
            return new ApiResponse<T> { Data = data, Success = true, Message = message, StatusCode = statusCode };
        }

        public ApiResponse<T> CreateErrorResponse<T>(string message, List<string> errors = null, int statusCode = 500)
        {
            return new ApiResponse<T> { Success = false, Message = message, Errors = errors, StatusCode = statusCode };
        }
    }
}
