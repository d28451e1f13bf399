/*
 * Copies an object by serializing it to JSON and reading it back. Clone goes through
 * Newtonsoft.Json and DeepClone through System.Text.Json. Only members the serializer writes and
 * can set again carry over to the copy.
 */
using System.Text.Json;
using Newtonsoft.Json;
using JsonSerializer = System.Text.Json.JsonSerializer;

namespace Lorvevia.Core.Extensions;

public static class CloneServiceExtensions
{
    public static T Clone<T>(this T source)
    {
        // Compares with default(T), so a null reference throws. So does a value type holding its
        // default, such as 0.
        if (EqualityComparer<T>.Default.Equals(source, default(T)))
            throw new ArgumentNullException(nameof(source));

        // Replace makes deserialization build fresh collections instead of adding to ones a
        // constructor already filled. Ignore drops a member that loops back to an object already
        // being written, where the serializer would otherwise throw.
        JsonSerializerSettings deserializeSettings = new JsonSerializerSettings
        {
            ObjectCreationHandling = ObjectCreationHandling.Replace
        },
                               serializeSettings = new JsonSerializerSettings
                               {
                                   ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                               };

        return
            JsonConvert.DeserializeObject<T>(
                                             JsonConvert.SerializeObject(source, serializeSettings), deserializeSettings);
    }

    /// <summary>
    /// One shared instance used by DeepClone. Read-only fields and properties are left out of the
    /// JSON, so they cannot reach the copy.
    /// </summary>
    private static readonly JsonSerializerOptions _jsonSerializerOptions = new JsonSerializerOptions
    {
        IgnoreReadOnlyFields = true,
        WriteIndented = false,
        IgnoreReadOnlyProperties = true,
        PropertyNameCaseInsensitive = true
    };

    public static T DeepClone<T>(this T obj)
    {
        if (EqualityComparer<T>.Default.Equals(obj, default(T)))
            throw new ArgumentNullException(nameof(obj));

        var json = JsonSerializer.Serialize(obj, _jsonSerializerOptions);
        return JsonSerializer.Deserialize<T>(json);
    }
}
