namespace Lorvevia.Core.Entities;

/// <summary>
/// Marks data transfer objects.
/// </summary>
public interface IDto
{
}
