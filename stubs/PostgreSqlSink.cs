// Stand-in for the Serilog.Sinks.PostgreSQL package, which no registry serves: the column writers
// PostgreSqlLogger builds and WriteTo.PostgreSQL. Each event is written at once as one row, through
// Npgsql with a parameterized INSERT. The table is not created here.
using Npgsql;
using NpgsqlTypes;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using Serilog.Sinks.PostgreSQL.ColumnWriters;

namespace Serilog.Sinks.PostgreSQL.ColumnWriters
{
    /// <summary>
    /// A null column map throws in this stub at the list copy, where the package falls back to its
    /// default columns. This stub's PostgreSQL also takes only these four arguments, while the
    /// package's adds options such as a schema name, batching, COPY and table creation.
    /// </summary>
    public abstract class ColumnWriterBase
    {
        protected ColumnWriterBase(NpgsqlDbType dbType)
        {
            DbType = dbType;
        }

        public NpgsqlDbType DbType { get; }

        public abstract object? GetValue(LogEvent logEvent, IFormatProvider? formatProvider = null);
    }

    public class MessageTemplateColumnWriter : ColumnWriterBase
    {
        public MessageTemplateColumnWriter(NpgsqlDbType dbType = NpgsqlDbType.Text) : base(dbType) { }

        public override object? GetValue(LogEvent logEvent, IFormatProvider? formatProvider = null) => logEvent.MessageTemplate.Text;
    }

    /// <summary>
    /// The level as its name when renderAsText is true, otherwise as its number.
    /// </summary>
    public class LevelColumnWriter : ColumnWriterBase
    {
        private readonly bool _renderAsText;

        public LevelColumnWriter(bool renderAsText = false, NpgsqlDbType dbType = NpgsqlDbType.Integer) : base(dbType)
        {
            _renderAsText = renderAsText;
        }

        public override object? GetValue(LogEvent logEvent, IFormatProvider? formatProvider = null) =>
            _renderAsText ? logEvent.Level.ToString() : (int)logEvent.Level;
    }

    /// <summary>
    /// The event's time in UTC, without a time zone for a timestamp column.
    /// </summary>
    public class TimestampColumnWriter : ColumnWriterBase
    {
        public TimestampColumnWriter(NpgsqlDbType dbType = NpgsqlDbType.Timestamp) : base(dbType) { }

        public override object? GetValue(LogEvent logEvent, IFormatProvider? formatProvider = null) =>
            DbType == NpgsqlDbType.TimestampTz ? logEvent.Timestamp.UtcDateTime : DateTime.SpecifyKind(logEvent.Timestamp.UtcDateTime, DateTimeKind.Unspecified);
    }

    public class ExceptionColumnWriter : ColumnWriterBase
    {
        public ExceptionColumnWriter(NpgsqlDbType dbType = NpgsqlDbType.Text) : base(dbType) { }

        public override object? GetValue(LogEvent logEvent, IFormatProvider? formatProvider = null) => logEvent.Exception?.ToString();
    }
}

namespace Serilog
{
    public static class LoggerConfigurationPostgreSqlExtensions
    {
        public static LoggerConfiguration PostgreSQL(this LoggerSinkConfiguration sinkConfiguration, string connectionString, string tableName, IDictionary<string, ColumnWriterBase> columnOptions, IFormatProvider? formatProvider = null)
        {
            return sinkConfiguration.Sink(new PostgreSqlSink(connectionString, tableName, columnOptions, formatProvider));
        }
    }

    internal sealed class PostgreSqlSink : ILogEventSink, IDisposable
    {
        private readonly NpgsqlDataSource _dataSource;
        private readonly IList<KeyValuePair<string, ColumnWriterBase>> _columns;
        private readonly IFormatProvider? _formatProvider;
        private readonly string _insert;

        public PostgreSqlSink(string connectionString, string tableName, IDictionary<string, ColumnWriterBase> columns, IFormatProvider? formatProvider)
        {
            _dataSource = NpgsqlDataSource.Create(connectionString);
            _columns = columns.ToList();
            _formatProvider = formatProvider;
            var names = string.Join(", ", _columns.Select(c => Quote(c.Key)));
            var values = string.Join(", ", _columns.Select((_, i) => $"@p{i}"));
            _insert = $"INSERT INTO {Quote(tableName)} ({names}) VALUES ({values})";
        }

        public void Emit(LogEvent logEvent)
        {
            using var command = _dataSource.CreateCommand(_insert);
            for (var i = 0; i < _columns.Count; i++)
            {
                var writer = _columns[i].Value;
                command.Parameters.Add(new NpgsqlParameter($"p{i}", writer.DbType) { Value = writer.GetValue(logEvent, _formatProvider) ?? DBNull.Value });
            }
            command.ExecuteNonQuery();
        }

        public void Dispose() => _dataSource.Dispose();

        private static string Quote(string identifier) => "\"" + identifier.Replace("\"", "\"\"") + "\"";
    }
}
