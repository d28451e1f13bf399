/*
 * Holds one process-wide service provider that any code can read or replace.
 */
namespace Lorvevia.Core.Utilities.IoC;

public static class ServiceTool
{
    public static IServiceProvider ServiceProvider
    {
        get; set;
    }
}
