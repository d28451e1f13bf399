/*
 * ASP.NET Core middleware that runs the rest of the request pipeline and turns any exception it
 * throws into a JSON error body built by the injected response factory. InvokeAsync catches the
 * exception and sets the JSON content type. HandleExceptionAsync unwraps one level of
 * AggregateException, picks a message and status by exception type, logs the exception, and writes
 * the serialized response with the factory's status code. Exceptions thrown by middleware
 * registered before this one are not caught here.
 */
using System.Collections.Generic;
using System.Text.Json;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Lorvevia.Core.Exceptions;
using Lorvevia.Core.Utilities.Results;

namespace Lorvevia.Core.Middlewares;

public class ExceptionHandlingMiddleware
{
    private readonly RequestDelegate _next;
    private readonly IApiResponseFactory _responseFactory;
    private readonly ILogger<ExceptionHandlingMiddleware> _logger;

    public ExceptionHandlingMiddleware(
        RequestDelegate next,
        IApiResponseFactory responseFactory,
        ILogger<ExceptionHandlingMiddleware> logger)
    {
        _next = next;
        _responseFactory = responseFactory;
        _logger = logger;
    }

    public async Task InvokeAsync(HttpContext context)
    {
        try
        {
            // Everything registered after this middleware runs inside this call, so its exceptions
            // land in the catch below.
            await _next(context).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            context.Response.ContentType = "application/json";
            await HandleExceptionAsync(context, ex).ConfigureAwait(false);
        }
    }

    private async Task HandleExceptionAsync(HttpContext context, Exception exception)
    {
        // Only the first inner exception is taken, and only one level deep; for example, a
        // KeyNotFoundException wrapped by Task.Wait then maps to 404 instead of the default 500.
        if (exception is AggregateException && exception.InnerException != null)
        {
            exception = exception.InnerException;
        }

        ApiResponse<object> apiResponse;

        // Cases are tested top to bottom and the first matching type wins, so a subclass of an
        // earlier case's type gets that case's message and status.
        switch (exception)
        {
            case KeyNotFoundException keyEx:
                _logger.LogError(keyEx, "Resource not found");
                apiResponse = _responseFactory.CreateErrorResponse<object>(
                    "Resource not found",
                    new List<string>(1) { keyEx.Message },
                    404);
                break;
            case FluentValidation.ValidationException validationEx:
                _logger.LogError(validationEx, "Validation error");
                apiResponse = _responseFactory.CreateErrorResponse<object>(
                    "Validation error",
                    new List<string>(1) { validationEx.Message },
                    400);
                break;
            case ApplicationException appEx:
                _logger.LogError(appEx, "Application error");
                apiResponse = _responseFactory.CreateErrorResponse<object>(
                    "Application error",
                    new List<string>(1) { appEx.Message },
                    500);
                break;
            case NotSupportedException notSupportedEx:
                _logger.LogError(notSupportedEx, "Not supported");
                apiResponse = _responseFactory.CreateErrorResponse<object>(
                    "Not supported",
                    new List<string>(1) { notSupportedEx.Message },
                    400);
                break;
            case LorveviaApiException apiException:
                _logger.LogError(apiException,
                    string.IsNullOrWhiteSpace(apiException.Message) ? apiException.ApiExceptionType.Value : apiException.Message);
                apiResponse = _responseFactory.CreateErrorResponse<object>(
                    $"Api exception: {apiException.ApiExceptionType.Value}",
                    new List<string>(1)
                    {
                        string.IsNullOrWhiteSpace(apiException.Message) ? apiException.ApiExceptionType.Value : apiException.Message
                    },
                    (int)apiException.StatusCode);
                break;
            case UnauthorizedAccessException unauthorizedEx:
                _logger.LogError(unauthorizedEx, "Unauthorized");
                apiResponse = _responseFactory.CreateErrorResponse<object>(
                    "Unauthorized",
                    new List<string>(1) { unauthorizedEx.Message },
                    401);
                break;
            // Mapped to 401, like UnauthorizedAccessException.
            case System.Security.SecurityException secEx:
                _logger.LogError(secEx, "Security error");
                apiResponse = _responseFactory.CreateErrorResponse<object>(
                    "Security error",
                    new List<string>(1) { secEx.Message },
                    401);
                break;
            // Anything unmatched becomes a 500 carrying the raw exception message.
            default:
                _logger.LogError(exception, "An error occurred");
                apiResponse = _responseFactory.CreateErrorResponse<object>(
                    "An error occurred",
                    new List<string>(1) { exception.Message },
                    500);
                break;
        }

        // The HTTP status is read from the built response, not set separately in each case.
        context.Response.StatusCode = apiResponse.StatusCode;
        // Property names are written in camelCase, and the options object is created anew for each
        // error.
        await context.Response.WriteAsync(
                JsonSerializer.Serialize(apiResponse, new JsonSerializerOptions
                    { PropertyNamingPolicy = JsonNamingPolicy.CamelCase }))
            .ConfigureAwait(false);
    }
}
