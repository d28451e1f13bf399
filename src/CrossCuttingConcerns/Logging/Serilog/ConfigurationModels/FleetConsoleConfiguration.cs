/*
 * Holds the minimum Serilog event level for this logger setting.
 */
using Serilog.Events;

namespace Lorvevia.Core.CrossCuttingConcerns.Logging.Serilog.ConfigurationModels;

public class FleetConsoleConfiguration
{
    public LogEventLevel MinimumLevel { get; set; }
}
