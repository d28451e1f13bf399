/*
 * Lets System.Text.Json read and write MongoDB ObjectId values as their plain string form,
 * rejecting tokens that are not strings or do not parse.
 */
using MongoDB.Bson;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Lorvevia.Core.Extensions;

public class ObjectIdJsonConverter : JsonConverter<ObjectId>
{
    public override ObjectId Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType != JsonTokenType.String)
        {
            throw new JsonException("Invalid ObjectId format. Expected a string.");
        }

        var value = reader.GetString();
        if (!ObjectId.TryParse(value, out var objectId))
        {
            throw new JsonException("Invalid ObjectId: " + value);
        }

        return objectId;
    }

    /// <summary>
    /// Writes the ObjectId's ToString form, which Read's TryParse accepts back.
    /// </summary>
    public override void Write(Utf8JsonWriter writer, ObjectId value, JsonSerializerOptions options)
    {
        writer.WriteStringValue(value.ToString());
    }
}
