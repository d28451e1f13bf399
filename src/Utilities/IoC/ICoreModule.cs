/*
 * A module registers its services into the container, given the application configuration.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Lorvevia.Core.Utilities.IoC;

public interface ICoreModule
{
    void Load(IServiceCollection services, IConfiguration configuration);
}
