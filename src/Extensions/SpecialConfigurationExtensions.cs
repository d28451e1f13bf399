/*
 * Reads configuration sections through a static configuration resolved from the global service
 * provider, including the flattened list of whitelist values.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Lorvevia.Core.Utilities.IoC;

namespace Lorvevia.Core.Extensions;

public static class SpecialConfigurationExtensions
{
    public static List<string> GetWhiteList()
    {
        // AsEnumerable also yields parent keys such as the section itself, which carry no value,
        // so the filter keeps only leaf values.
        return Configuration.GetSection("WhiteList").AsEnumerable().Where(ip => !string.IsNullOrEmpty(ip.Value)).Select(ip => ip.Value).ToList();
    }

    public static IConfigurationSection GetName(string name)
    {
        return Configuration.GetSection(name);
    }

    /// <summary>
    /// Resolved once when the static field is initialized, so ServiceTool.ServiceProvider must be
    /// set before these methods run.
    /// </summary>
    static readonly IConfiguration Configuration = ServiceTool.ServiceProvider.GetService<IConfiguration>();
}
