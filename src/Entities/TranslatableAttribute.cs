namespace Lorvevia.Core.Entities;

/// <summary>
/// Marks a string property to translate. The translation goes to the property named
/// TranslatedPropertyName, or over the marked property itself when no name is given.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class TranslatableAttribute : Attribute
{
    public TranslatableAttribute(string? translatedPropertyName = null)
    {
        TranslatedPropertyName = translatedPropertyName;
    }

    public string? TranslatedPropertyName { get; }
}
