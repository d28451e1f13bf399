/*
 * Builds a Serilog logger from the application's configuration and adds a console sink that
 * renders with the invariant culture.
 */
using System.Globalization;
using Microsoft.Extensions.Configuration;
using Serilog;
using Lorvevia.Core.DependencyResolvers;

namespace Lorvevia.Core.CrossCuttingConcerns.Logging.Serilog.Loggers;

/// <summary>
/// Writes each event as text on the console.
/// </summary>
public class ConsoleLogger : LoggerServiceBase, ITransientService
{
    public ConsoleLogger(IConfiguration configuration)
    {
        // ReadFrom.Configuration runs first, so levels and sinks set in configuration apply as
        // well.
        Logger = new LoggerConfiguration()
            .ReadFrom
            .Configuration(configuration)
            .WriteTo
            .Console(formatProvider: CultureInfo.InvariantCulture)
            .CreateLogger();
    }
}
