/*
 * Checks the core's extension methods and helpers with fixed inputs: value masking, time zone
 * conversion, enum descriptions, cloning, dictionary helpers, JSON converters, type helpers, API
 * exception factories and page URI building. Shipping, CreateOrderCommandHandler and Document
 * serve only as inputs to these checks. ContextExtensionTests needs the shared database, so it
 * joins the "Database" collection.
 */
using System.ComponentModel;
using System.Dynamic;
using System.Globalization;
using System.Net;
using System.Text.Json;
using Lorvevia.Core.Entities.Concrete;
using Lorvevia.Core.Enums;
using Lorvevia.Core.Exceptions;
using Lorvevia.Core.Extensions;
using Lorvevia.Core.Utilities.URI;
using Microsoft.EntityFrameworkCore;
using MongoDB.Bson;
using Newtonsoft.Json;
using JsonSerializer = System.Text.Json.JsonSerializer;
using Xunit;

namespace Lorvevia.Core.Tests;

/// <summary>
/// Only Post carries a Description attribute, so Courier checks the fallback to the member name.
/// </summary>
public enum Shipping
{
    [Description("Sent by post")]
    Post,
    Courier
}

public class CreateOrderCommandHandler
{
}

public class Document
{
    public ObjectId Id { get; set; }
}

public class ExtensionTests
{
    [Fact]
    public void Masks_by_the_shape_of_the_value()
    {
        // Worked cases: an address keeps the first character of its local part and the whole
        // domain, and 11 digits keep the last 4. 16 digits keep the first 4 and the last 4, 7
        // characters keep 2 at each end, 4 characters are fully masked, and an empty string stays
        // empty.
        Assert.Equal("a**@example.com", "ada@example.com".MaskValue());
        Assert.Equal("*******8901", "12345678901".MaskValue());
        Assert.Equal("1234********5678", "1234567812345678".MaskValue());
        Assert.Equal("ab***fg", "abcdefg".MaskValue());
        Assert.Equal("****", "1234".MaskValue());
        Assert.Equal(string.Empty, "".MaskValue());
    }

    [Fact]
    public void Converts_between_utc_and_a_named_time_zone()
    {
        var utc = new DateTime(2024, 7, 1, 12, 0, 0, DateTimeKind.Utc);

        // Berlin is on UTC+2 in July, so 12:00 UTC becomes 14:00, and converting back from the
        // named zone gives the original UTC value.
        var berlin = utc.ConvertToLocalTimeZone("Europe/Berlin");
        Assert.Equal(new DateTime(2024, 7, 1, 14, 0, 0), berlin);
        Assert.Equal(utc, berlin.ConvertToUtc("Europe/Berlin"));
        Assert.Equal("20240701", utc.ToPrettyDate(CultureInfo.InvariantCulture));

        // The conversion is expected to reject a time whose Kind is not Utc, an unknown zone id
        // and a blank zone id, each with the exception type shown.
        Assert.Throws<ArgumentException>(() => DateTime.SpecifyKind(utc, DateTimeKind.Unspecified).ConvertToLocalTimeZone("Europe/Berlin"));
        Assert.Throws<ArgumentException>(() => utc.ConvertToLocalTimeZone("Nowhere/Nothing"));
        Assert.Throws<ArgumentNullException>(() => berlin.ConvertToUtc(" "));
    }

    [Fact]
    public void Describes_enum_values()
    {
        Assert.Equal("Sent by post", Shipping.Post.GetDescription());
        Assert.Equal("Courier", Shipping.Courier.GetDescription());
        // An undefined enum value falls back to its number as text, while a value that is not an
        // enum gives null.
        Assert.Equal("5", ((Shipping)5).GetDescription());
        Assert.Null(5.GetDescription());
        Assert.Equal("Financial Control", ApproachType.FinancialControl.GetDisplayDescription());
        Assert.Equal("Ascending", OrderDirection.Ascending.GetDisplayDescription());
    }

    [Fact]
    public void Clones_are_independent_copies()
    {
        var group = new Group { Name = "admins", UserGroups = [new UserGroup { UserId = 3 }] };

        // The original's UserGroups element is changed after cloning, yet both copies keep 3, so
        // even Clone is expected not to share the collection's elements with the original.
        var clone = group.Clone();
        var deepClone = group.DeepClone();
        group.UserGroups.Single().UserId = 4;

        Assert.Equal("admins", clone.Name);
        Assert.Equal(3, clone.UserGroups.Single().UserId);
        Assert.Equal(3, deepClone.UserGroups.Single().UserId);
        Assert.Throws<ArgumentNullException>(() => ((Group)null).Clone());
        Assert.Throws<ArgumentNullException>(() => ((Group)null).DeepClone());
    }

    [Fact]
    public void Dictionary_gets_or_adds_and_updates_only_present_keys()
    {
        var counts = new Dictionary<string, int> { ["a"] = 1 };

        // The existing value 1 is returned and 5 is ignored; b is absent, so 2 is added and
        // returned. TryUpdate changes only keys that are already present.
        Assert.Equal(1, counts.GetOrAdd("a", 5));
        Assert.Equal(2, counts.GetOrAdd("b", 2));
        Assert.True(counts.TryUpdate("a", 10));
        Assert.False(counts.TryUpdate("c", 3));
        Assert.Equal(new Dictionary<string, int> { ["a"] = 10, ["b"] = 2 }, counts);
    }

    [Fact]
    public void Dynamic_json_reads_an_object_into_an_expando_with_capitalised_names()
    {
        var options = new JsonSerializerOptions { Converters = { new DynamicJsonConverter() } };

        // Property names are expected to be capitalised on read, so "name" becomes Name, with each
        // value kept as a JsonElement. They are written back with the capitalised names, and a
        // root that is not an object throws.
        dynamic value = JsonSerializer.Deserialize<ExpandoObject>("""{"name":"Ada","age":36}""", options);

        Assert.Equal("Ada", ((JsonElement)value.Name).GetString());
        Assert.Equal(36, ((JsonElement)value.Age).GetInt32());
        Assert.Equal("""{"Name":"Ada","Age":36}""", JsonSerializer.Serialize((ExpandoObject)value, options));
        Assert.Throws<System.Text.Json.JsonException>(() => JsonSerializer.Deserialize<ExpandoObject>("[1]", options));
    }

    [Fact]
    public void ObjectId_converters_read_and_write_the_id()
    {
        var id = ObjectId.GenerateNewId();
        var options = new JsonSerializerOptions { Converters = { new ObjectIdJsonConverter() } };

        // The System.Text.Json converter writes the id as its hex string and rejects a string that
        // is not a valid id.
        Assert.Equal($$"""{"Id":"{{id}}"}""", JsonSerializer.Serialize(new Document { Id = id }, options));
        Assert.Equal(id, JsonSerializer.Deserialize<Document>($$"""{"Id":"{{id}}"}""", options).Id);
        Assert.Throws<System.Text.Json.JsonException>(() => JsonSerializer.Deserialize<Document>("""{"Id":"nope"}""", options));

        var converter = new ObjectIdNewtonsoftJsonConverter();
        // The Newtonsoft converter writes a {"$oid": ...} object, and null for ObjectId.Empty. On
        // read it accepts both that object and a plain string, turns null into ObjectId.Empty and
        // rejects a number.
        Assert.Equal($$$"""{"Id":{"$oid":"{{{id}}}"}}""", JsonConvert.SerializeObject(new Document { Id = id }, converter));
        Assert.Equal("""{"Id":null}""", JsonConvert.SerializeObject(new Document(), converter));
        Assert.Equal(id, JsonConvert.DeserializeObject<Document>($$$"""{"Id":{"$oid":"{{{id}}}"}}""", converter).Id);
        Assert.Equal(id, JsonConvert.DeserializeObject<Document>($$"""{"Id":"{{id}}"}""", converter).Id);
        Assert.Equal(ObjectId.Empty, JsonConvert.DeserializeObject<Document>("""{"Id":null}""", converter).Id);
        Assert.Throws<JsonSerializationException>(() => JsonConvert.DeserializeObject<Document>("""{"Id":5}""", converter));
    }

    [Fact]
    public void Cache_tags_and_innermost_types_come_from_the_type()
    {
        Assert.Equal("Order", typeof(CreateOrderCommandHandler).GenerateCacheTag());
        // The first generic argument is followed down, so Dictionary<List<int>, string> leads
        // through List<int> to int rather than to string; a non-generic type returns itself.
        Assert.Equal(typeof(int), typeof(Dictionary<List<int>, string>).GetInnermostNonGenericType());
        Assert.Equal(typeof(string), typeof(string).GetInnermostNonGenericType());
    }

    [Fact]
    public void Api_exception_helpers_throw_with_their_type_and_status()
    {
        // ThrowIfNull given only a message defaults to NotFound with HTTP 404, while the
        // collection check takes its type and status as arguments.
        var missing = Assert.Throws<LorveviaApiException>(() => LorveviaApiException.ThrowIfNull(null, "no group"));
        Assert.Equal((ApiExceptionType.NotFound, HttpStatusCode.NotFound, "no group"), (missing.ApiExceptionType, missing.StatusCode, missing.Message));

        var empty = Assert.Throws<LorveviaApiException>(() => LorveviaApiException.ThrowIfNullOrEmptyCollection(new List<int>(), "no items", ApiExceptionType.BadRequest, HttpStatusCode.BadRequest));
        Assert.Equal((ApiExceptionType.BadRequest, HttpStatusCode.BadRequest), (empty.ApiExceptionType, empty.StatusCode));
        Assert.Throws<LorveviaApiException>(() => LorveviaApiException.ThrowIfNullOrEmpty("", "empty"));
        Assert.Throws<LorveviaApiException>(() => LorveviaApiException.ThrowIfNullOrWhiteSpace(" ", "blank"));
        LorveviaApiException.ThrowIfNullOrWhiteSpace("text", "blank");

        Assert.Equal(("Forbidden", HttpStatusCode.Forbidden), (LorveviaApiException.Forbidden().Message, LorveviaApiException.Forbidden().StatusCode));
        var inner = new TimeoutException();
        Assert.Same(inner, LorveviaApiException.InternalServerError("down", inner).InnerException);
    }

    [Fact]
    public void Uri_manager_adds_the_page_to_a_route()
    {
        // The route already has a query string, so the page number and size are expected to be
        // appended after it with "&", on top of the base address.
        var uri = new UriManager("https://api.example.com/").GeneratePageRequestUri(new PaginationFilter { PageNumber = 3, PageSize = 25 }, "groups?tenant=7");

        Assert.Equal("https://api.example.com/groups?tenant=7&pageNumber=3&pageSize=25", uri.ToString());
    }
}

/// <summary>
/// This class has no constructor that resets the database, so the test calls Reset itself and adds
/// one tenant, which makes the expected query count 1.
/// </summary>
[Collection("Database")]
public class ContextExtensionTests
{
    [Fact]
    public void Gets_a_set_and_a_query_by_type()
    {
        DatabaseFixture.Reset();
        using var context = new TestDbContext();
        context.Tenants.Add(new Tenant());
        context.SaveChanges();

        // The set resolved from a Type is expected to be the same DbSet instance as the context's
        // Tenants property, and QueryableOf finds the entity by its full type name.
        Assert.Same(context.Tenants, context.Set<Tenant>(typeof(Tenant)));
        Assert.Equal(1, context.QueryableOf<Tenant>(typeof(Tenant).FullName).Count());
    }
}
