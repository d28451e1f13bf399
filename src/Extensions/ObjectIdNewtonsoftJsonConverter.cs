/*
 * Lets Newtonsoft.Json read an ObjectId from a plain string, from MongoDB extended JSON of the
 * form {"$oid": "..."} or from null, and writes only the extended form. ObjectId.Empty and null
 * map to each other in both directions.
 */
using MongoDB.Bson;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Lorvevia.Core.Extensions;
public class ObjectIdNewtonsoftJsonConverter : JsonConverter
{
    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(ObjectId);
    }

    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        // JObject.Load consumes the whole object, so properties other than $oid are read past and
        // ignored; any other token kind throws.
        return reader.TokenType switch
        {
            JsonToken.String => ObjectId.TryParse(reader.Value?.ToString(), out var id) ? id : throw new JsonSerializationException("Invalid ObjectId format."),
            JsonToken.StartObject => ObjectId.TryParse(JObject.Load(reader)["$oid"]?.ToString(), out var objId) ? objId : throw new JsonSerializationException("Invalid ObjectId format."),
            JsonToken.Null => ObjectId.Empty,
            _ => throw new JsonSerializationException("Invalid ObjectId format.")
        };
    }

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        if (value is ObjectId objectId && objectId != ObjectId.Empty)
        {
            writer.WriteStartObject();
            writer.WritePropertyName("$oid");
            writer.WriteValue(objectId.ToString());
            writer.WriteEndObject();
        }
        else
        {
            writer.WriteNull();
        }
    }
}
