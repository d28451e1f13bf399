/*
 * Holds the connection string and collection name for MongoDB logging.
 */
namespace Lorvevia.Core.CrossCuttingConcerns.Logging.Serilog.ConfigurationModels;

public class MongoDbConfiguration
{
    public string ConnectionString { get; set; }
    public string Collection { get; set; }
}
