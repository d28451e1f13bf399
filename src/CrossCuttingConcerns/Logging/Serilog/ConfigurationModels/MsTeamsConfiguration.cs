/*
 * Holds one channel hook address setting for Teams logging.
 */
namespace Lorvevia.Core.CrossCuttingConcerns.Logging.Serilog.ConfigurationModels;

public class MsTeamsConfiguration
{
    public string ChannelHookAddress { get; set; }
}
