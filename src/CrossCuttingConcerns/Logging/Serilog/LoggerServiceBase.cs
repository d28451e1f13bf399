namespace Lorvevia.Core.CrossCuttingConcerns.Logging.Serilog;

/// <summary>
/// Base of the loggers: each builds its own Serilog logger, and callers write through it.
/// </summary>
public abstract class LoggerServiceBase
{
    public global::Serilog.ILogger Logger { get; set; }

    public void Verbose(string message) => Logger.Verbose(message);

    public void Debug(string message) => Logger.Debug(message);

    public void Info(string message) => Logger.Information(message);

    public void Warn(string message) => Logger.Warning(message);

    public void Error(string message) => Logger.Error(message);

    public void Error(System.Exception exception, string message) => Logger.Error(exception, message);

    public void Fatal(string message) => Logger.Fatal(message);
}
