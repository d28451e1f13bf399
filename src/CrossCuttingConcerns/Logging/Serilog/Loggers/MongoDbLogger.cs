/*
 * Binds the MongoDB settings, then builds a Serilog logger from configuration with a sink that
 * stores events as BSON documents in the named collection.
 */
using Microsoft.Extensions.Configuration;
using Serilog;
using Lorvevia.Core.CrossCuttingConcerns.Logging.Serilog.ConfigurationModels;
using Lorvevia.Core.DependencyResolvers;
using Lorvevia.Core.Utilities.Messages;

namespace Lorvevia.Core.CrossCuttingConcerns.Logging.Serilog.Loggers;

/// <summary>
/// Writes each event as a document to the configured MongoDB collection.
/// </summary>
public class MongoDbLogger : LoggerServiceBase, ITransientService
{
    public MongoDbLogger(IConfiguration configuration)
    {
        // Binds the MongoDbConfiguration section; a missing section throws with the shared
        // message.
        var logConfig = configuration
            .GetSection("SeriLogConfigurations:MongoDbConfiguration")
            .Get<MongoDbConfiguration>()
            ?? throw new ArgumentNullException(SerilogMessages.NullOptionsMessage);

        // ConnectionString selects the server and database, and Collection selects the target
        // collection.
        Logger = new LoggerConfiguration()
            .ReadFrom
            .Configuration(configuration)
            .WriteTo
            .MongoDBBson(logConfig.ConnectionString, logConfig.Collection)
            .CreateLogger();
    }
}
