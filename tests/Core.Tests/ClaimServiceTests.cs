/*
 * Tests ClaimService against a request built by ForRequest and the ClaimsPrincipal extensions. The
 * service reads the request user's claims, switches the active tenant and organization, and takes
 * the inventory id from a header. HasClaim looks up the user's claim names in FusionCache under a
 * key of the active tenant and the user. ForRequest builds the provider, sets the HTTP context on
 * its accessor and only then resolves the service from a scope, so the service sees that request.
 */
using System.Net;
using System.Security.Claims;
using Lorvevia.Core.CrossCuttingConcerns.Caching;
using Lorvevia.Core.Extensions;
using Lorvevia.Core.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using ZiggyCreatures.Caching.Fusion;

namespace Lorvevia.Core.Tests;

public class ClaimServiceTests
{
    /// <summary>
    /// User 5 in tenants 7 and 8 with 7 active, organization 70, and not a super admin. Each
    /// AddTenantIds call adds one tenant, as GetTenantIds later returns both.
    /// </summary>
    private static List<Claim> UserClaims()
    {
        var claims = new List<Claim>();
        claims.AddNameIdentifier("5");
        claims.AddName("Ada");
        claims.AddEmail("ada@example.com");
        claims.AddTenantIds("7");
        claims.AddTenantIds("8");
        claims.AddActiveTenantId("7");
        claims.AddOrganizationIds("70");
        claims.AddActiveOrganizationId("70");
        claims.AddTimeZone("Europe/Berlin");
        claims.AddRoles(["admin", "user"]);
        claims.AddIsSuperAdmin(false);
        return claims;
    }

    /// <summary>
    /// The claim service of a request, as the core's module registers it.
    /// </summary>
    private static (IClaimService Service, HttpContext Context, ServiceProvider Provider) ForRequest(List<Claim> claims, string path = "/groups")
    {
        var provider = TestServices.Build();
        var scope = provider.CreateScope();
        var context = new DefaultHttpContext
        {
            RequestServices = scope.ServiceProvider,
            User = new ClaimsPrincipal(new ClaimsIdentity(claims, "test"))
        };
        context.Request.Path = path;
        // The header that SetInventoryContextFromHeader reads, with the value 42.
        context.Request.Headers["X-Inventory-Id"] = "42";
        context.Request.Headers.UserAgent = "tests/1.0";
        context.Connection.RemoteIpAddress = IPAddress.IPv6Loopback;
        provider.GetRequiredService<IHttpContextAccessor>().HttpContext = context;
        // The provider is returned so the caller can dispose it; the scope is not disposed here.
        return (scope.ServiceProvider.GetRequiredService<IClaimService>(), context, provider);
    }

    [Fact]
    public void Reads_the_request_user_and_switches_tenant_and_organization()
    {
        var (claims, context, provider) = ForRequest(UserClaims());
        using var _ = provider;

        Assert.Equal(5, claims.GetUserId());
        Assert.Equal(new long[] { 7, 8 }, claims.GetTenantIds());
        Assert.Equal(7, claims.GetActiveTenantId());
        Assert.Equal(new long[] { 70 }, claims.GetOrganizationIds());
        Assert.Equal("Ada", claims.GetName());
        Assert.Equal("Europe/Berlin", claims.GetTimeZone());
        // The IPv6 loopback address reads as "::1".
        Assert.Equal("::1", claims.GetRemoteIpAddress());
        Assert.Equal("tests/1.0", claims.GetUserAgent());
        Assert.Equal(new[] { "ada@example.com" }, claims.Claims("email"));
        Assert.False(claims.GetIsSuperAdmin());

        // Switching changes the request's User too, and replaces its activeTenantId claim rather
        // than adding a second one.
        claims.SwitchTenant(8);
        claims.SwitchOrganization(80);
        Assert.Equal(8, claims.GetActiveTenantId());
        Assert.Equal(80, claims.GetActiveOrganizationId());
        Assert.Equal(8, context.User.GetActiveTenantId());
        Assert.Single(context.User.Claims("activeTenantId"));

        // The inventory id is 0 until the header is read. SetInventoryId then overrides the
        // header's value.
        Assert.Equal(0, claims.GetActiveInventoryId());
        claims.SetInventoryContextFromHeader();
        Assert.Equal(42, claims.GetActiveInventoryId());
        claims.SetInventoryId(9);
        Assert.Equal(9, claims.GetActiveInventoryId());
    }

    [Fact]
    public void Skips_the_inventory_header_on_hubs_and_reads_defaults_without_claims()
    {
        var (claims, _, provider) = ForRequest([], "/hub/notifications");
        using var __ = provider;

        // The header still holds 42, but it is skipped on a path under /hub.
        claims.SetInventoryContextFromHeader();
        Assert.Equal(0, claims.GetActiveInventoryId());
        Assert.Equal(0, claims.GetUserId());
        Assert.Equal(0, claims.GetActiveTenantId());
        // With no time zone claim, Europe/Istanbul is returned.
        Assert.Equal("Europe/Istanbul", claims.GetTimeZone());
        Assert.False(claims.HasClaim("Anything"));
    }

    [Fact]
    public void HasClaim_reads_the_users_claims_from_the_cache_of_the_active_tenant()
    {
        var (claims, _, provider) = ForRequest(UserClaims());
        using var _ = provider;
        var cache = provider.GetRequiredService<IFusionCache>();

        // The claim is not granted until the cache holds the list under tenant 7 and user 5.
        Assert.False(claims.HasClaim("CreateGroupCommand"));
        cache.Set<IEnumerable<string>>($"{CacheKeys.TenantIdUserIdForClaim}=7|5", ["CreateGroupCommand"]);
        Assert.True(claims.HasClaim("CreateGroupCommand"));
        Assert.False(claims.HasClaim("DeleteGroupCommand"));

        claims.SwitchTenant(8);
        // After switching, the lookup uses tenant 8, which has no entry.
        Assert.False(claims.HasClaim("CreateGroupCommand"));

        var superAdmin = UserClaims().Where(c => c.Type != "isSuperAdmin").ToList();
        superAdmin.AddIsSuperAdmin(true);
        // A super admin is granted a claim that appears in no cache entry.
        Assert.True(ForRequest(superAdmin).Service.HasClaim("DeleteGroupCommand"));
    }

    [Fact]
    public void Principal_extensions_read_roles_tenants_and_super_admin()
    {
        var principal = new ClaimsPrincipal(new ClaimsIdentity(UserClaims(), "test"));

        Assert.Equal(new[] { "admin", "user" }, principal.ClaimRoles());
        Assert.Equal(new long[] { 7, 8 }, principal.GetTenantIds());
        Assert.Equal(7, principal.GetActiveTenantId());
        Assert.False(principal.GetIsSuperAdmin());
        // A principal without claims gives 0 as its active tenant.
        Assert.Equal(0, new ClaimsPrincipal(new ClaimsIdentity()).GetActiveTenantId());
        // A null principal gives null instead of throwing.
        Assert.Null(((ClaimsPrincipal)null).Claims("email"));
    }
}
