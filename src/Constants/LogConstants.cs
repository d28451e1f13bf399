/*
 * Exposes each logger class as a Type through a static property, so code can refer to a logger by
 * type. Every read returns the same Type object for that class.
 */
using Lorvevia.Core.CrossCuttingConcerns.Logging.Serilog.Loggers;

namespace Lorvevia.Core.Constants;

public static class LogConstants
{
    public static Type FileLogger => typeof(FileLogger);
    public static Type LogstashLogger => typeof(LogstashLogger);
    public static Type FleetConsoleLogger => typeof(FleetConsoleLogger);
    public static Type MongoDbLogger => typeof(MongoDbLogger);
    public static Type MsSqlLogger => typeof(MsSqlLogger);
    public static Type MsTeamsLogger => typeof(MsTeamsLogger);
    public static Type PostgreSqlLogger => typeof(PostgreSqlLogger);
    public static Type ConsoleLogger => typeof(ConsoleLogger);
}
