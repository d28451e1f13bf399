/*
 * Reads a JSON object into an ExpandoObject, one member per property. Each name's first letter is
 * upper-cased, and values are deserialized with the caller's options. Writing treats the
 * ExpandoObject as a dictionary.
 */
using System.Dynamic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Lorvevia.Core.Extensions;

public class DynamicJsonConverter : JsonConverter<ExpandoObject>
{
    public override ExpandoObject Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // Only an object can start the value. Any other token throws JsonException.
        if (reader.TokenType != JsonTokenType.StartObject)
            throw new JsonException();

        var expando = new ExpandoObject();
        IDictionary<string, object> dict = expando;

        // Repeated property names overwrite, so the last value wins.
        while (reader.Read())
        {
            if (reader.TokenType == JsonTokenType.EndObject)
                return expando;

            // Get the key.
            if (reader.TokenType != JsonTokenType.PropertyName)
                throw new JsonException();

            string? propertyName = reader.GetString();

            // updating the property name with case sensitive.
            if (propertyName != null)
            {
                // Upper-cases only the first character, so "userName" becomes "UserName".
                propertyName = char.ToUpper(propertyName[0]) + propertyName.Substring(1, propertyName.Length - 1);
                // Get the value.
                reader.Read();
                // Reads the whole value, nested objects and arrays included, leaving the reader on
                // its last token for the next loop step. Without an object converter in the
                // options, the result is a JsonElement.
                var propertyValue = JsonSerializer.Deserialize<object>(ref reader, options);

                // Add to dictionary.
                dict[propertyName] = propertyValue;
            }
        }

        // Reached only if reading ends before the closing brace.
        return expando;
    }

    public override void Write(Utf8JsonWriter writer, ExpandoObject value, JsonSerializerOptions options)
    {
        // Keys are written as stored, so names capitalized by Read stay capitalized.
        JsonSerializer.Serialize<IDictionary<string, object>>(writer, value, options);
    }
}
