/*
 * Catches any exception thrown further down the ASP.NET Core request pipeline and turns it into a
 * JSON error reply. InvokeAsync runs the next delegate inside a try block. On failure it marks the
 * response as JSON and passes the exception to HandleException. HandleException picks a title and
 * status code from the exception's type, logs it, builds an ApiResponse through the injected
 * factory and writes it with camel-case property names.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Text.Json;
using System.Threading.Tasks;
using FluentValidation;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Lorvevia.Core.Exceptions;
using Lorvevia.Core.Utilities.Results;

namespace Lorvevia.Core.Extensions
{
    public class ExceptionHandlingMiddleware
    {
        /// <summary>
        /// The rest of the pipeline; only exceptions it throws reach the catch below.
        /// </summary>
        private readonly RequestDelegate _next;

        private readonly IApiResponseFactory _apiResponseFactory;
        private readonly ILogger<ExceptionHandlingMiddleware> _logger;


        public ExceptionHandlingMiddleware(RequestDelegate next, IApiResponseFactory responseFactory, ILogger<ExceptionHandlingMiddleware> logger)
        {
            _next = next;
            _apiResponseFactory = responseFactory;
            _logger = logger;
        }

        public async Task InvokeAsync(HttpContext context)
        {
            try
            {
                await _next(context);
            }
            catch (Exception exception)
            {
                // Set before the handler runs, so the body is labelled JSON whichever case is
                // chosen.
                context.Response.ContentType = "application/json";

                await HandleException(context, exception);
            }
        }

        private async Task HandleException(HttpContext context, Exception exception)
        {
            // Only one level is unwrapped, and InnerException is the first inner exception, so any
            // further inner exceptions are not reported.
            if (exception is AggregateException && exception.InnerException != null)
                exception = exception.InnerException;

            ApiResponse<object> response;
            // Cases are tested top to bottom, so an exception deriving from a type matched earlier
            // takes that earlier case: an ApplicationException subclass yields 500 before later
            // cases are tried.
            switch (exception)
            {
                case KeyNotFoundException ex:
                    _logger.LogError(exception, "Resource not found");
                    response = _apiResponseFactory.CreateErrorResponse<object>("Resource not found", new List<string>(1) { exception.Message }, 404);
                    break;
                case ValidationException ex:
                    _logger.LogError(exception, "Validation error");
                    response = _apiResponseFactory.CreateErrorResponse<object>("Validation error", new List<string>(1) { exception.Message }, 400);
                    break;
                case ApplicationException ex:
                    _logger.LogError(exception, "Application error");
                    response = _apiResponseFactory.CreateErrorResponse<object>("Application error", new List<string>(1) { exception.Message }, 500);
                    break;
                case NotSupportedException ex:
                    _logger.LogError(exception, "Not supported");
                    response = _apiResponseFactory.CreateErrorResponse<object>("Not supported", new List<string>(1) { exception.Message }, 400);
                    break;
                case LorveviaApiException apiException:
                    // A blank message falls back to the ApiExceptionType value, both in the log
                    // and as the single entry in the errors list.
                    _logger.LogError(apiException, string.IsNullOrWhiteSpace(apiException.Message) ? apiException.ApiExceptionType.Value : apiException.Message);
                    // The HTTP status comes from the exception's own StatusCode, cast to int, not
                    // from a fixed number.
                    response = _apiResponseFactory.CreateErrorResponse<object>($"Api exception: {apiException.ApiExceptionType.Value}", new List<string>(1) { string.IsNullOrWhiteSpace(apiException.Message) ? apiException.ApiExceptionType.Value : apiException.Message }, (int)apiException.StatusCode);
                    break;
                case UnauthorizedAccessException ex:
                    _logger.LogError(exception, "Unauthorized");
                    response = _apiResponseFactory.CreateErrorResponse<object>("Unauthorized", new List<string>(1) { exception.Message }, 401);
                    break;
                case SecurityException ex:
                    _logger.LogError(exception, "Security error");
                    response = _apiResponseFactory.CreateErrorResponse<object>("Security error", new List<string>(1) { exception.Message }, 401);
                    break;
                // Any unmatched type becomes a 500, with its raw message as the only error.
                default:
                    _logger.LogError(exception, "An error occurred");
                    response = _apiResponseFactory.CreateErrorResponse<object>("An error occurred", new List<string>(1) { exception.Message }, 500);
                    break;
            }

            // The status is read back from the built response, so whatever code the factory stores
            // is what the client receives.
            context.Response.StatusCode = response.StatusCode;

            await context.Response.WriteAsync(JsonSerializer.Serialize(response, new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase
            }));
        }
    }
}
