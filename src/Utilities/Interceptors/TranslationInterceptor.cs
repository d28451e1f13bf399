/*
 * Translates the marked string properties of each entity that Entity Framework materializes, but
 * only when the static TranslationContext switch is on and the entity implements ITranslatable.
 * The current culture's name picks the language passed to the translation service, and the
 * property's original value is the key. Each translation either overwrites the marked property or
 * goes to the named string property.
 */
using System.Globalization;
using System.Reflection;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Lorvevia.Core.DependencyResolvers;
using Lorvevia.Core.Entities;
using Lorvevia.Core.Services;

namespace Lorvevia.Core.Utilities.Interceptors;

public class TranslationInterceptor : IMaterializationInterceptor, ISingletonService
{
    private ITranslationService _translationService;

    public TranslationInterceptor(ITranslationService translationService)
    {
        _translationService = translationService;
    }
    public object InitializedInstance(MaterializationInterceptionData materializationData, object entity)
    {
        // TranslateEnabled is static, so a single setting applies to every context and thread at
        // once.
        if (!TranslationContext.TranslateEnabled || entity is not ITranslatable) return entity;

        // A name such as "en-US"; the invariant culture has an empty name.
        var culture = CultureInfo.CurrentCulture.Name;

        // Sadece çevrilebilir alanları bul
        var translatableProps = entity.GetType()
            .GetProperties()
            .Where(p => p.GetCustomAttribute<TranslatableAttribute>() != null)
            .ToList();

        foreach (var prop in translatableProps)
        {
            var attr = prop.GetCustomAttribute<TranslatableAttribute>();
            var translatedPropName = attr!.TranslatedPropertyName;

            // Çevrilecek string alanı bul
            if (prop.GetValue(entity) is string originalValue && !string.IsNullOrEmpty(originalValue))
            {
                // Reached only for non-empty strings; a marked property that does not hold a
                // string is left alone.
                var translated = _translationService.GetTranslation(originalValue, culture);

                if (string.IsNullOrWhiteSpace(translatedPropName))
                {
                    // Hedef property adı belirtilmemişse: çevir ve üzerine yaz
                    prop.SetValue(entity, translated);
                }
                else
                {
                    // Localized property set et (örn: Title → TitleLocalized)
                    var translatedProp = entity.GetType().GetProperty(translatedPropName);
                    // A missing or non-string target only writes a console warning, and the entity
                    // is still returned.
                    if (translatedProp != null && translatedProp.PropertyType == typeof(string))
                    {
                        translatedProp.SetValue(entity, translated);
                    }
                    else
                    {
                        Console.WriteLine($"Uyarı: '{translatedPropName}' özelliği bulunamadı veya türü string değil.");
                    }
                }
            }
        }

        return entity;
    }
}
