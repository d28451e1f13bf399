/*
 * Binds the Teams settings, then builds a Serilog logger from configuration that sends each event
 * to the web hook named there.
 */
using Microsoft.Extensions.Configuration;
using Serilog;
using Lorvevia.Core.CrossCuttingConcerns.Logging.Serilog.ConfigurationModels;
using Lorvevia.Core.DependencyResolvers;
using Lorvevia.Core.Utilities.Messages;

namespace Lorvevia.Core.CrossCuttingConcerns.Logging.Serilog.Loggers;

/// <summary>
/// Posts each event to the configured MS Teams channel web hook.
/// </summary>
public class MsTeamsLogger : LoggerServiceBase, ITransientService
{
    public MsTeamsLogger(IConfiguration configuration)
    {
        // A missing MsTeamsConfiguration section throws with the shared null-options message.
        var logConfig = configuration
            .GetSection("SeriLogConfigurations:MsTeamsConfiguration")
            .Get<MsTeamsConfiguration>()
            ?? throw new ArgumentNullException(SerilogMessages.NullOptionsMessage);

        // Settings read by ReadFrom.Configuration also apply, alongside the hook sink.
        Logger = new LoggerConfiguration()
            .ReadFrom
            .Configuration(configuration)
            .WriteTo
            .MicrosoftTeams(logConfig.ChannelHookAddress)
            .CreateLogger();
    }
}
