/*
 * Tests the core's web pieces on an in-process ASP.NET Core test server: the exception middleware,
 * the IpControl white list and enum schemas in Swagger. TestApplication registers the core module,
 * controllers and Swagger, sets ServiceTool, adds the exception middleware, then lets each test
 * map its own routes before it starts the app. Each test then sends requests through the in-memory
 * client and checks status codes and JSON bodies.
 */
using System.Net;
using System.Text.Json;
using FluentValidation;
using Lorvevia.Core.DependencyResolvers;
using Lorvevia.Core.Enums;
using Lorvevia.Core.Exceptions;
using Lorvevia.Core.Extensions;
using Lorvevia.Core.Utilities.IoC;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.OpenApi.Any;
using Swashbuckle.AspNetCore.SwaggerGen;
using Xunit;

namespace Lorvevia.Core.Tests;

/// <summary>
/// The value Huge is larger than an int can hold, so a schema title built from it is only correct
/// if the enum's long value is kept.
/// </summary>
public enum Wide : long { Small = 1, Huge = 5000000000 }

[ApiController]
[Route("reports")]
public class ReportsController : ControllerBase
{
    /// <summary>
    /// The attribute is checked against the WhiteList settings that the IP test supplies.
    /// </summary>
    [IpControl]
    [HttpGet]
    public string Get() => "report";
}

/// <summary>
/// An ASP.NET Core application on the test server, wired as a caller wires the core.
/// </summary>
public sealed class TestApplication : IAsyncDisposable
{
    private readonly WebApplication _app;

    public TestApplication(Dictionary<string, string> settings, Action<WebApplication> map)
    {
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseTestServer();
        builder.Configuration.AddInMemoryCollection(settings);
        builder.Services.AddDependencyResolvers(builder.Configuration, [new CoreModule()]);
        builder.Services.AddControllers().AddApplicationPart(typeof(ReportsController).Assembly);
        builder.Services.AddSwaggerGen();
        _app = builder.Build();
        ServiceTool.ServiceProvider = _app.Services;
        // The middleware is added before the test's routes are mapped, so exceptions from those
        // routes reach it.
        _app.ConfigureCustomExceptionMiddleware();
        map(_app);
        // The constructor blocks on StartAsync because a constructor cannot await; the client is
        // only valid after the app has started.
        _app.StartAsync().GetAwaiter().GetResult();
        Client = _app.GetTestClient();
    }

    public HttpClient Client { get; }

    public IServiceProvider Services => _app.Services;

    public async ValueTask DisposeAsync() => await _app.DisposeAsync();
}

public class WebTests
{
    private static async Task<(HttpStatusCode Status, JsonElement Body)> GetJson(HttpClient client, string path)
    {
        var response = await client.GetAsync(path);
        // The body is parsed whatever the status, so every error response has to be JSON.
        return (response.StatusCode, JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement);
    }

    [Fact]
    public async Task Exception_middleware_answers_each_exception_with_its_status_as_camel_case_json()
    {
        await using var app = new TestApplication([], a =>
        {
            a.MapGet("/api", string () => throw new LorveviaApiException(ApiExceptionType.Forbidden, "no entry", HttpStatusCode.Forbidden));
            a.MapGet("/blank", string () => throw new LorveviaApiException(ApiExceptionType.Unauthorized, " ", HttpStatusCode.Unauthorized));
            a.MapGet("/validation", string () => throw new ValidationException("name is empty"));
            a.MapGet("/missing", string () => throw new AggregateException(new KeyNotFoundException("no such key")));
            a.MapGet("/unknown", string () => throw new Exception("broken"));
            a.MapGet("/fine", () => "fine");
        });

        var (status, body) = await GetJson(app.Client, "/api");
        Assert.Equal(HttpStatusCode.Forbidden, status);
        // The exact text shows the camel-case property names, the message built from the exception
        // type, and the exception's text in errors.
        Assert.Equal("""{"success":false,"statusCode":403,"message":"Api exception: Forbidden","errors":["no entry"]}""", body.GetRawText());

        (status, body) = await GetJson(app.Client, "/blank");
        Assert.Equal(HttpStatusCode.Unauthorized, status);
        // A message that is only whitespace is expected to be replaced in errors by the exception
        // type's name.
        Assert.Equal("Unauthorized", body.GetProperty("errors")[0].GetString());

        (status, body) = await GetJson(app.Client, "/validation");
        Assert.Equal(HttpStatusCode.BadRequest, status);
        Assert.Equal("Validation error", body.GetProperty("message").GetString());

        (status, body) = await GetJson(app.Client, "/missing");
        // The AggregateException is expected to be unwrapped, so KeyNotFoundException maps to 404
        // and keeps its own message.
        Assert.Equal(HttpStatusCode.NotFound, status);
        Assert.Equal("no such key", body.GetProperty("errors")[0].GetString());

        (status, body) = await GetJson(app.Client, "/unknown");
        Assert.Equal(HttpStatusCode.InternalServerError, status);
        Assert.Equal(500, body.GetProperty("statusCode").GetInt32());

        Assert.Equal("fine", await app.Client.GetStringAsync("/fine"));
    }

    [Fact]
    public async Task Ip_control_forbids_an_address_outside_the_white_list()
    {
        await using var app = new TestApplication(new() { ["WhiteList:0"] = "10.1.2.3", ["WhiteList:1"] = "::1" }, a =>
        {
            a.Use((context, next) =>
            {
                // The test server has no real remote address, so this middleware sets it from a
                // request header before the controller runs.
                context.Connection.RemoteIpAddress = IPAddress.Parse(context.Request.Headers["X-Test-Address"]);
                return next(context);
            });
            a.MapControllers();
        });

        async Task<HttpResponseMessage> From(string address)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, "/reports");
            request.Headers.Add("X-Test-Address", address);
            return await app.Client.SendAsync(request);
        }

        Assert.Equal("report", await (await From("10.1.2.3")).Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.OK, (await From("::1")).StatusCode);
        // An IPv4 address mapped into IPv6 is expected to match its IPv4 entry in the white list.
        Assert.Equal(HttpStatusCode.OK, (await From("::ffff:10.1.2.3")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await From("10.1.2.4")).StatusCode);
    }

    [Fact]
    public async Task Swagger_enum_schemas_list_member_names()
    {
        await using var app = new TestApplication([], _ => { });
        var repository = new SchemaRepository();

        app.Services.GetRequiredService<ISchemaGenerator>().GenerateSchema(typeof(OrderDirection), repository);

        var schema = repository.Schemas[nameof(OrderDirection)];
        // Enum values are expected as member names and not as numbers; OrderDirection has exactly
        // these two.
        Assert.Equal(new[] { "Ascending", "Descending" }, schema.Enum.Select(e => ((OpenApiString)e).Value));

        // The title is the last member's number, whatever the enum's underlying type.
        app.Services.GetRequiredService<ISchemaGenerator>().GenerateSchema(typeof(Wide), repository);
        schema = repository.Schemas[nameof(Wide)];
        Assert.Equal(new[] { "Small", "Huge" }, schema.Enum.Select(e => ((OpenApiString)e).Value));
        Assert.Equal("5000000000", schema.Title);
    }
}
