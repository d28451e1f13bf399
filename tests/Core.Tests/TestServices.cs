/*
 * Builds dependency-injection containers the way a consuming application would, with in-memory
 * settings, the core module and a logger that records each entry, and stores the result in
 * ServiceTool.ServiceProvider. It can also wrap an object in a Castle proxy whose interceptors are
 * chosen by the core's aspect selector.
 */
using Castle.DynamicProxy;
using Lorvevia.Core.DependencyResolvers;
using Lorvevia.Core.Extensions;
using Lorvevia.Core.Utilities.Interceptors;
using Lorvevia.Core.Utilities.IoC;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Lorvevia.Core.Tests;

/// <summary>
/// Builds a provider as a caller does, with the core's module and the given settings, and sets it
/// as ServiceTool.ServiceProvider.
/// </summary>
public static class TestServices
{
    public static ServiceProvider Build(Dictionary<string, string> settings = null, Action<IServiceCollection> configure = null)
    {
        // A null settings dictionary becomes an empty configuration.
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(settings ?? new()).Build();
        var services = new ServiceCollection();
        services.AddSingleton<IConfiguration>(configuration);
        services.AddLogging(logging => logging.AddProvider(new RecordingLoggerProvider()));
        services.AddDependencyResolvers(configuration, [new CoreModule()]);
        // This runs after the core's registrations, so a test can register a replacement here, and
        // the later registration is the one resolved.
        configure?.Invoke(services);
        var provider = services.BuildServiceProvider();
        // ServiceTool holds one static provider, so the most recent Build replaces it for every
        // test.
        ServiceTool.ServiceProvider = provider;
        return provider;
    }

    /// <summary>
    /// CreateInterfaceProxyWithTarget needs T to be an interface; calls through the proxy pass
    /// through the interceptors that AspectInterceptorSelector chooses.
    /// </summary>
    public static T Proxy<T>(T target) where T : class =>
        new ProxyGenerator().CreateInterfaceProxyWithTarget(target, new ProxyGenerationOptions { Selector = new AspectInterceptorSelector() });
}

/// <summary>
/// Keeps every message logged through Microsoft.Extensions.Logging.
/// </summary>
public sealed class RecordingLoggerProvider : ILoggerProvider
{
    /// <summary>
    /// One static list shared by every provider and test; entries pile up across tests unless they
    /// are removed.
    /// </summary>
    public static readonly List<(string Category, Exception Exception, string Message)> Entries = new();

    public ILogger CreateLogger(string categoryName) => new RecordingLogger(categoryName);

    public void Dispose() { }

    private sealed class RecordingLogger(string category) : ILogger
    {
        public IDisposable BeginScope<TState>(TState state) where TState : notnull => null;

        public bool IsEnabled(LogLevel logLevel) => true;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            // The lock is there because loggers may write from several threads at once.
            lock (Entries)
                Entries.Add((category, exception, formatter(state, exception)));
        }
    }
}
