/*
 * Adds ExceptionHandlingMiddleware to the ASP.NET Core pipeline.
 */
using Microsoft.AspNetCore.Builder;
using Lorvevia.Core.Middlewares;

namespace Lorvevia.Core.Extensions;

public static class ExceptionMiddlewareExtensions
{
    public static void ConfigureCustomExceptionMiddleware(this IApplicationBuilder app)
    {
        // Middleware sees only exceptions from components added after it, so call order matters.
        app.UseMiddleware<Middlewares.ExceptionHandlingMiddleware>();
    }
}
