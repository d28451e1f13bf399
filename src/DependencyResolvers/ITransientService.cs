namespace Lorvevia.Core.DependencyResolvers;

/// <summary>
/// Marks a class to be registered with the transient lifetime.
/// </summary>
public interface ITransientService
{
}
