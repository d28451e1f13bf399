/*
 * Registers services by letting each module, in array order, add its own registrations to the
 * shared service collection using the given configuration.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Lorvevia.Core.Utilities.IoC;

namespace Lorvevia.Core.Extensions;

public static class ServiceCollectionExtensions
{
    public static void AddDependencyResolvers(this IServiceCollection services, IConfiguration configuration, ICoreModule[] modules)
    {
        foreach (var module in modules)
        {
            module.Load(services, configuration);
        }
    }
}
