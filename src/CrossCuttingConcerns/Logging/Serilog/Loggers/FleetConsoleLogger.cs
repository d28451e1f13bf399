/*
 * Binds the fleet console settings, then builds a Serilog logger from configuration that writes
 * JSON events to the console at the configured minimum level.
 */
using Microsoft.Extensions.Configuration;
using Serilog.Formatting.Json;
using Serilog;
using Lorvevia.Core.CrossCuttingConcerns.Logging.Serilog.ConfigurationModels;
using Lorvevia.Core.DependencyResolvers;
using Lorvevia.Core.Utilities.Messages;

namespace Lorvevia.Core.CrossCuttingConcerns.Logging.Serilog.Loggers;

/// <summary>
/// Writes each event as one line of JSON on the console, from the configured minimum level.
/// </summary>
public class FleetConsoleLogger : LoggerServiceBase, ITransientService
{
    public FleetConsoleLogger(IConfiguration configuration)
    {
        // Throws when the FleetConsoleConfiguration section is missing.
        var logConfig = configuration
            .GetSection("SeriLogConfigurations:FleetConsoleConfiguration")
            .Get<FleetConsoleConfiguration>()
            ?? throw new ArgumentNullException(SerilogMessages.NullOptionsMessage);

        // MinimumLevel.Is comes after ReadFrom.Configuration, so it overrides any minimum set
        // there; renderMessage adds the rendered text beside the template.
        Logger = new LoggerConfiguration()
            .ReadFrom
            .Configuration(configuration)
            .MinimumLevel.Is(logConfig.MinimumLevel)
            .WriteTo
            .Console(new JsonFormatter(renderMessage: true))
            .CreateLogger();
    }
}
