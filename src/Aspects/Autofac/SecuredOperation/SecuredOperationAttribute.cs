/*
 * Runs before an intercepted call and throws SecurityException unless the caller may proceed. It
 * gets the claim service from the current request's services when there is a request, and from the
 * root provider otherwise. The call goes through when the bypass flag is set or the user is a
 * super admin. A zero user or tenant id denies it. Otherwise it passes only if the cached claim
 * list for that tenant and user contains the intercepted target's reflected type name.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Lorvevia.Core.CrossCuttingConcerns.Caching;
using Lorvevia.Core.Extensions;
using Lorvevia.Core.Services;
using Lorvevia.Core.Utilities.Interceptors;
using Lorvevia.Core.Utilities.IoC;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Threading;
using Castle.DynamicProxy;
using Lorvevia.Core.Settings;
using ZiggyCreatures.Caching.Fusion;

namespace Lorvevia.Core.Aspects.Autofac.SecuredOperation;

[AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method)]
public class SecuredOperationAttribute : MethodInterceptionAttribute
{
    private readonly IFusionCache _cacheManager;
    /// <summary>
    /// AsyncLocal keeps the flag per async flow. A value set in one flow is seen by that flow and
    /// the tasks it starts, but not by other requests.
    /// </summary>
    private static readonly AsyncLocal<bool> _bypassAuthorization = new();

    public static bool BypassAuthorization
    {
        get { return _bypassAuthorization.Value; }
        set { _bypassAuthorization.Value = value; }
    }

    public SecuredOperationAttribute(string alias = "", string description = "", string scope = "", string category = "", bool isSystemClaim = false)
    {
        // Resolved once, when the attribute is built, from the root provider. If no cache is
        // registered this stays null, and every non-bypassed, non-admin call is denied.
        _cacheManager = ServiceTool.ServiceProvider.GetService<IFusionCache>();
        Priority = LorveviaSettings.Priorities.SecuredOperationAspectPriority;
    }

    protected override void OnBefore(IInvocation invocation)
    {
        IClaimService? claimService;
        try
        {
            var httpContextAccess = ServiceTool.ServiceProvider.GetRequiredService<IHttpContextAccessor>();
            // Request services come first, so a scoped claim service sees the current request's
            // user.
            claimService = httpContextAccess.HttpContext?.RequestServices != null
                ? httpContextAccess.HttpContext.RequestServices.GetRequiredService<IClaimService>()
                : ServiceTool.ServiceProvider.GetRequiredService<IClaimService>();
        }
        catch (System.Exception)
        {
            // Any failure while reaching the request services falls back to the root provider.
            claimService = ServiceTool.ServiceProvider.GetRequiredService<IClaimService>();
        }

        if (BypassAuthorization || claimService.GetIsSuperAdmin())
            return;

        var userId = claimService.GetUserId();
        var tenantId = claimService.GetActiveTenantId();
        if (userId == 0 || tenantId == 0)
            throw new SecurityException("Authorizations Denied");


        // With tenant 3 and user 7 the key is the claim prefix followed by "=3|7".
        var claimsMaybe = _cacheManager?.TryGet<IEnumerable<string>>($"{CacheKeys.TenantIdUserIdForClaim}={tenantId}|{userId}");
        // For a nested target type this is the name of its enclosing type.
        var identity = invocation.TargetType?.ReflectedType?.Name;

        // Three conditions must all hold: the cache exists, the entry is found, and the list holds
        // the name.
        if (claimsMaybe.HasValue && claimsMaybe.Value.HasValue && claimsMaybe.Value.Value.Contains(identity))
            return;

        throw new SecurityException("Authorizations Denied");
    }
}
