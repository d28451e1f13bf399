namespace Lorvevia.Core.DependencyResolvers;

/// <summary>
/// Marks a class to be registered with the singleton lifetime.
/// </summary>
public interface ISingletonService
{
}
