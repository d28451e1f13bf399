using System.Net;
using System.Net.Mail;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Lorvevia.Core.ApiDoc;
using Lorvevia.Core.CrossCuttingConcerns.Caching;
using Lorvevia.Core.Settings;
using Lorvevia.Core.Utilities.IoC;
using ZiggyCreatures.Caching.Fusion;

namespace Lorvevia.Core.DependencyResolvers;

/// <summary>
/// Registers what the core's own classes need: every class that carries a lifetime marker, as
/// itself and as its interfaces, and the services those classes resolve.
/// </summary>
public class CoreModule : ICoreModule
{
    private static readonly Type[] Markers = [typeof(ITransientService), typeof(IScopedService), typeof(ISingletonService)];

    public void Load(IServiceCollection services, IConfiguration configuration)
    {
        foreach (var type in typeof(CoreModule).Assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && !t.IsGenericTypeDefinition))
        {
            ServiceLifetime lifetime;
            if (typeof(ISingletonService).IsAssignableFrom(type))
                lifetime = ServiceLifetime.Singleton;
            else if (typeof(IScopedService).IsAssignableFrom(type))
                lifetime = ServiceLifetime.Scoped;
            else if (typeof(ITransientService).IsAssignableFrom(type))
                lifetime = ServiceLifetime.Transient;
            else
                continue;

            services.Add(new ServiceDescriptor(type, type, lifetime));
            // Each interface resolves to the registration of the class, so a scoped or singleton
            // class is one instance whichever of its types is asked for.
            foreach (var serviceType in type.GetInterfaces().Except(Markers))
                services.Add(new ServiceDescriptor(serviceType, provider => provider.GetRequiredService(type), lifetime));
        }

        services.AddHttpContextAccessor();

        var cacheOptions = configuration.GetSection(nameof(CacheOptions)).Get<CacheOptions>() ?? new CacheOptions();
        services.AddFusionCache().WithOptions(cacheOptions).WithDefaultEntryOptions(cacheOptions.DefaultEntryOptions);

        services.Configure<AppSettings>(configuration.GetSection(nameof(AppSettings)));

        // The same EmailConfiguration keys that MailManager reads.
        var email = configuration.GetSection("EmailConfiguration");
        services.AddFluentEmail(email["SenderEmail"], email["SenderName"])
            .AddSmtpSender(() => new SmtpClient(email["SmtpServer"], email.GetValue<int>("SmtpPort"))
            {
                EnableSsl = email.GetValue<bool>("UseSsl") || email.GetValue<bool>("EnableStartTls"),
                Credentials = string.IsNullOrEmpty(email["UserName"]) ? null : new NetworkCredential(email["UserName"], email["Password"])
            });

        services.ConfigureSwaggerGen(options => options.SchemaFilter<EnumSchemaFilter>());
    }
}
