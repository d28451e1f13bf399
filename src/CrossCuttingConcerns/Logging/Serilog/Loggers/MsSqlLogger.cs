/*
 * Binds the SQL Server settings, then builds a Serilog logger from configuration with a sink that
 * writes rows to the Logs table, rendering with the invariant culture.
 */
using Microsoft.Extensions.Configuration;
using System.Globalization;
using Serilog.Sinks.MSSqlServer;
using Serilog;
using Lorvevia.Core.CrossCuttingConcerns.Logging.Serilog.ConfigurationModels;
using Lorvevia.Core.DependencyResolvers;
using Lorvevia.Core.Utilities.Messages;

namespace Lorvevia.Core.CrossCuttingConcerns.Logging.Serilog.Loggers;

/// <summary>
/// Writes each event as a row of the Logs table in SQL Server, creating the table if it is missing.
/// </summary>
public class MsSqlLogger : LoggerServiceBase, ITransientService
{
    public MsSqlLogger(IConfiguration configuration)
    {
        // Throws when the MsSqlConfiguration section is missing, before any connection is tried.
        var logConfig = configuration
            .GetSection("SeriLogConfigurations:MsSqlConfiguration")
            .Get<MsSqlConfiguration>()
            ?? throw new ArgumentNullException(SerilogMessages.NullOptionsMessage);

        // AutoCreateSqlTable lets the sink create Logs when it is missing, so no table needs
        // preparing, but the login needs the right to create it.
        Logger = new LoggerConfiguration()
            .ReadFrom
            .Configuration(configuration)
            .WriteTo
            .MSSqlServer(
                connectionString: logConfig.ConnectionString,
                sinkOptions: new MSSqlServerSinkOptions { TableName = "Logs", AutoCreateSqlTable = true },
                formatProvider: CultureInfo.InvariantCulture)
            .CreateLogger();
    }
}
