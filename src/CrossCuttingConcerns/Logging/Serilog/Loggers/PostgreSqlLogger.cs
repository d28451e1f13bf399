/*
 * Builds a Serilog logger that reads its base settings from configuration and also writes every
 * event to a PostgreSQL table named Logs. The connection string comes from the
 * PostgreConfiguration section under SeriLogConfigurations.
 */
using System.Globalization;
using Microsoft.Extensions.Configuration;
using NpgsqlTypes;
using Serilog;
using Serilog.Sinks.PostgreSQL.ColumnWriters;
using Lorvevia.Core.CrossCuttingConcerns.Logging.Serilog.ConfigurationModels;
using Lorvevia.Core.DependencyResolvers;
using Lorvevia.Core.Utilities.Messages;

namespace Lorvevia.Core.CrossCuttingConcerns.Logging.Serilog.Loggers;

public class PostgreSqlLogger : LoggerServiceBase, ITransientService
{
    public PostgreSqlLogger(IConfiguration configuration)
    {
        // Get returns null when the section is absent, so construction throws before any logger
        // exists.
        var logConfig = configuration
            .GetSection("SeriLogConfigurations:PostgreConfiguration")
            .Get<PostgreConfiguration>()
            ?? throw new ArgumentNullException(SerilogMessages.NullOptionsMessage);

        // Each key is a column name in Logs. The level is written as text into a varchar column
        // rather than as a number.
        IDictionary<string, ColumnWriterBase> columnWriters = new Dictionary<string, ColumnWriterBase>
        {
            { "MessageTemplate", new MessageTemplateColumnWriter(NpgsqlDbType.Text) },
            { "Level", new LevelColumnWriter(true, NpgsqlDbType.Varchar) },
            { "TimeStamp", new TimestampColumnWriter(NpgsqlDbType.Timestamp) },
            { "Exception", new ExceptionColumnWriter(NpgsqlDbType.Text) }
        };

        // Settings from configuration are applied first, then the PostgreSQL sink is added.
        // Invariant culture keeps message formatting the same on every server locale.
        Logger = new LoggerConfiguration()
            .ReadFrom
            .Configuration(configuration)
            .WriteTo
            .PostgreSQL(
                connectionString: logConfig.ConnectionString,
                tableName: "Logs",
                columnOptions: columnWriters,
                formatProvider: CultureInfo.InvariantCulture)
            .CreateLogger();
    }
}
