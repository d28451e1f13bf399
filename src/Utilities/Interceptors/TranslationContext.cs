namespace Lorvevia.Core.Utilities.Interceptors;

/// <summary>
/// Tells TranslationInterceptor whether the entities being loaded are to be translated.
/// </summary>
public static class TranslationContext
{
    public static bool TranslateEnabled { get; set; }
}
