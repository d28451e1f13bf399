/*
 * Bound from SeriLogConfigurations:PostgreConfiguration; holds the PostgreSQL logger's connection
 * string.
 */
namespace Lorvevia.Core.CrossCuttingConcerns.Logging.Serilog.ConfigurationModels;

public class PostgreConfiguration
{
    public string ConnectionString { get; set; }
}
