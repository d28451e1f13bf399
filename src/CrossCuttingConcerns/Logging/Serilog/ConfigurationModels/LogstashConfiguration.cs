/*
 * Settings holder with one URL for sending logs to Logstash.
 */
namespace Lorvevia.Core.CrossCuttingConcerns.Logging.Serilog.ConfigurationModels;

public class LogstashConfiguration
{
    public string Url { get; set; }
}
