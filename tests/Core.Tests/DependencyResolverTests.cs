/*
 * Checks the lifetimes the core module gives its marked classes through TestServices.Build.
 * ClaimService is scoped and resolves to one instance per scope, by class and by interface alike.
 * ApiResponseFactory is one instance across scopes, and EmailService is new on each request.
 */
using Lorvevia.Core.DependencyResolvers;
using Lorvevia.Core.Extensions;
using Lorvevia.Core.Services;
using Lorvevia.Core.Utilities.Interceptors;
using Lorvevia.Core.Utilities.Mail;
using Lorvevia.Core.Utilities.Results;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Lorvevia.Core.Tests;

public class DependencyResolverTests
{
    [Fact]
    public void Core_module_registers_marked_classes_with_their_lifetimes_as_themselves_and_their_interfaces()
    {
        using var provider = TestServices.Build(configure: services =>
        {
            // The mediator and translation service are added because
            // DispatchDomainEventsInterceptor takes an IMediator and TranslationInterceptor an
            // ITranslationService.
            services.AddMediatR(c => c.RegisterServicesFromAssemblyContaining<DependencyResolverTests>());
            services.AddSingleton<ITranslationService, SuffixTranslationService>();
        });
        using var first = provider.CreateScope();
        using var second = provider.CreateScope();

        Assert.Same(first.ServiceProvider.GetRequiredService<IClaimService>(), first.ServiceProvider.GetRequiredService<ClaimService>());
        Assert.NotSame(first.ServiceProvider.GetRequiredService<IClaimService>(), second.ServiceProvider.GetRequiredService<IClaimService>());
        Assert.Same(first.ServiceProvider.GetRequiredService<IApiResponseFactory>(), second.ServiceProvider.GetRequiredService<ApiResponseFactory>());
        Assert.NotSame(first.ServiceProvider.GetRequiredService<IEmailService>(), first.ServiceProvider.GetRequiredService<IEmailService>());
        Assert.NotNull(first.ServiceProvider.GetRequiredService<DispatchDomainEventsInterceptor>());
        Assert.NotNull(first.ServiceProvider.GetRequiredService<IpControlAttribute>());
        // The translation interceptor is a single instance for the whole provider.
        Assert.Same(provider.GetRequiredService<TranslationInterceptor>(), provider.GetRequiredService<TranslationInterceptor>());

        // Neither of these interfaces resolves to a service.
        Assert.Null(provider.GetService<IScopedService>());
        Assert.Null(provider.GetService<IMailService>());
    }
}
