/*
 * Holds the SQL Server connection string for database log storage.
 */
namespace Lorvevia.Core.CrossCuttingConcerns.Logging.Serilog.ConfigurationModels;

public class MsSqlConfiguration
{
    public string ConnectionString { get; set; }
}
