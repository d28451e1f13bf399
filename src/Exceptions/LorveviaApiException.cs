/*
 * Carries an API error kind and an HTTP status inside an exception, with factory methods for
 * common statuses and guard methods that throw when a value is missing. ApiExceptionType is a
 * fixed set of named instances whose Value also serves as the default message.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net;

namespace Lorvevia.Core.Exceptions;

public class LorveviaApiException : Exception
{
    /// <summary>
    /// With no message, the exception message falls back to the type's Value, for example
    /// "NotFound".
    /// </summary>
    public LorveviaApiException(ApiExceptionType apiExceptionType, string? message = null, HttpStatusCode statusCode = HttpStatusCode.BadRequest) : base(message ?? apiExceptionType.Value)
    {
        ApiExceptionType = apiExceptionType;
        StatusCode = statusCode;
    }

    public LorveviaApiException(ApiExceptionType apiExceptionType, string? message, HttpStatusCode statusCode, Exception innerException) : base(message ?? apiExceptionType.Value, innerException)
    {
        ApiExceptionType = apiExceptionType;
        StatusCode = statusCode;
    }

    public ApiExceptionType ApiExceptionType { get; }
    /// <summary>
    /// Settable, so a handler can change the status after construction; both constructors overwrite
    /// the initializer.
    /// </summary>
    public HttpStatusCode StatusCode { get; set; } = HttpStatusCode.BadRequest;

    #region Static Methods

    public static LorveviaApiException NotFound(string? message = null)
    {
        return new LorveviaApiException(ApiExceptionType.NotFound, message, HttpStatusCode.NotFound);
    }
    public static LorveviaApiException BadRequest(string? message = null)
    {
        return new LorveviaApiException(ApiExceptionType.BadRequest, message, HttpStatusCode.BadRequest);
    }
    public static LorveviaApiException Unauthorized(string? message = null)
    {
        return new LorveviaApiException(ApiExceptionType.Unauthorized, message, HttpStatusCode.Unauthorized);
    }
    public static LorveviaApiException Forbidden(string? message = null)
    {
        return new LorveviaApiException(ApiExceptionType.Forbidden, message, HttpStatusCode.Forbidden);
    }
    /// <summary>
    /// Only this factory takes an inner exception, which may be null.
    /// </summary>
    public static LorveviaApiException InternalServerError(string? message = null, Exception? exception = null)
    {
        return new LorveviaApiException(ApiExceptionType.InternalServerError, message, HttpStatusCode.InternalServerError, exception);
    }

    #endregion

    #region Validators

    /// <summary>
    /// [NotNull] tells the compiler that obj is non-null once the call returns. type and statusCode
    /// default separately: passing only BadRequest as type still yields status 404.
    /// </summary>
    public static void ThrowIfNull([NotNull] object? obj, string message, ApiExceptionType type = null, HttpStatusCode statusCode = HttpStatusCode.NotFound)
    {
        if (obj is null)
        {
            type ??= ApiExceptionType.NotFound;
            throw new LorveviaApiException(type, message, statusCode);
        }
    }
    /// <summary>
    /// Throws for null or "", but accepts whitespace-only text such as "  ".
    /// </summary>
    public static void ThrowIfNullOrEmpty(string? obj, string message, ApiExceptionType type = null, HttpStatusCode statusCode = HttpStatusCode.NotFound)
    {
        if (string.IsNullOrEmpty(obj))
        {
            type ??= ApiExceptionType.NotFound;
            throw new LorveviaApiException(type, message, statusCode);
        }
    }
    /// <summary>
    /// Also rejects text made only of whitespace.
    /// </summary>
    public static void ThrowIfNullOrWhiteSpace(string? obj, string message, ApiExceptionType type = null, HttpStatusCode statusCode = HttpStatusCode.NotFound)
    {
        if (string.IsNullOrWhiteSpace(obj))
        {
            type ??= ApiExceptionType.NotFound;
            throw new LorveviaApiException(type, message, statusCode);
        }
    }
    /// <summary>
    /// Takes the non-generic ICollection, so arrays and List&lt;T&gt; qualify; a null or zero-count
    /// collection throws.
    /// </summary>
    public static void ThrowIfNullOrEmptyCollection(System.Collections.ICollection? obj, string message, ApiExceptionType type = null, HttpStatusCode statusCode = HttpStatusCode.NotFound)
    {
        if (obj is null || obj.Count == 0)
        {
            type ??= ApiExceptionType.NotFound;
            throw new LorveviaApiException(type, message, statusCode);
        }
    }

    #endregion
}

/// <summary>
/// Instances are created only here, so there are exactly five, and they compare by reference; Value
/// holds the name used as the default message.
/// </summary>
public class ApiExceptionType
{
    public static ApiExceptionType NotFound = new ApiExceptionType("NotFound");
    public static ApiExceptionType BadRequest = new ApiExceptionType("BadRequest");
    public static ApiExceptionType Unauthorized = new ApiExceptionType("Unauthorized");
    public static ApiExceptionType Forbidden = new ApiExceptionType("Forbidden");
    public static ApiExceptionType InternalServerError = new ApiExceptionType("InternalServerError");

    public string Value { get; }
    private ApiExceptionType(string value)
    {
        Value = value;
    }
}
