namespace Lorvevia.Core.Services;

/// <summary>
/// Translations by language code, then by key.
/// </summary>
public class TranslationData
{
    public Dictionary<string, Dictionary<string, string>> Translations { get; set; } = new();
}
