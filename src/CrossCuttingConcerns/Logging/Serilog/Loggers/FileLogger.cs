/*
 * Binds the file log settings, then builds a Serilog logger that writes one rolling file per day
 * in the configured folder, rendering with the invariant culture.
 */
using Microsoft.Extensions.Configuration;
using System.Globalization;
using Serilog;
using Lorvevia.Core.CrossCuttingConcerns.Logging.Serilog.ConfigurationModels;
using Lorvevia.Core.DependencyResolvers;
using Lorvevia.Core.Utilities.Messages;

namespace Lorvevia.Core.CrossCuttingConcerns.Logging.Serilog.Loggers;

/// <summary>
/// Writes to a file a day, log-yyyyMMdd.txt, in the configured folder.
/// </summary>
public class FileLogger : LoggerServiceBase, ITransientService
{
    public FileLogger(IConfiguration configuration)
    {
        // A missing section throws here, so the logger is never built without a folder.
        var logConfig = configuration
            .GetSection("SeriLogConfigurations:FileLogConfiguration")
            .Get<FileLogConfiguration>()
            ?? throw new ArgumentNullException(SerilogMessages.NullOptionsMessage);

        // Rolling by day makes Serilog put the date into the name log-.txt, inside FolderPath.
        Logger = new LoggerConfiguration()
            .ReadFrom
            .Configuration(configuration)
            .WriteTo
            .File(
                path: Path.Combine(logConfig.FolderPath, "log-.txt"),
                rollingInterval: RollingInterval.Day,
                formatProvider: CultureInfo.InvariantCulture)
            .CreateLogger();
    }
}
