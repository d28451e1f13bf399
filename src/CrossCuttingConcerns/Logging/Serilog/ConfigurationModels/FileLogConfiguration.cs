/*
 * Settings holder with a single folder path for file log output.
 */
namespace Lorvevia.Core.CrossCuttingConcerns.Logging.Serilog.ConfigurationModels;

public class FileLogConfiguration
{
    public string FolderPath { get; set; }
}
