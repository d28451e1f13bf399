/*
 * Looks up translations by key and language code, sync or async, and exposes bulk data and an
 * initialization step.
 */
namespace Lorvevia.Core.Services;

public interface ITranslationService
{
    Task<TranslationData> GetTranslationsDataAsync(CancellationToken cancellationToken = default);

    Task<string> GetTranslationAsync(string key, string languageCode);

    string GetTranslation(string key, string languageCode);

    Task InitializeAsync();
}
