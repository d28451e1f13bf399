/*
 * Binds the Logstash settings, then builds a Serilog logger from configuration with an HTTP sink
 * aimed at their Url.
 */
using Microsoft.Extensions.Configuration;
using Serilog;
using Lorvevia.Core.CrossCuttingConcerns.Logging.Serilog.ConfigurationModels;
using Lorvevia.Core.DependencyResolvers;
using Lorvevia.Core.Utilities.Messages;

namespace Lorvevia.Core.CrossCuttingConcerns.Logging.Serilog.Loggers;

/// <summary>
/// Posts each event as JSON to the configured Logstash HTTP input.
/// </summary>
public class LogstashLogger : LoggerServiceBase, ITransientService
{
    public LogstashLogger(IConfiguration configuration)
    {
        // Missing settings throw before the logger exists, so this constructor never leaves Logger
        // unset.
        var logConfig = configuration
            .GetSection("SeriLogConfigurations:LogstashConfiguration")
            .Get<LogstashConfiguration>()
            ?? throw new ArgumentNullException(SerilogMessages.NullOptionsMessage);

        // Sinks read from configuration also receive each event, alongside this HTTP sink.
        Logger = new LoggerConfiguration()
            .ReadFrom
            .Configuration(configuration)
            .WriteTo
            .Http(logConfig.Url)
            .CreateLogger();
    }
}
