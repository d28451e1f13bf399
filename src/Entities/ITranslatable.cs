namespace Lorvevia.Core.Entities;

/// <summary>
/// Marks entities whose [Translatable] properties are translated when they are loaded.
/// </summary>
public interface ITranslatable
{
}
