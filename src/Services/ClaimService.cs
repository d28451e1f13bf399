/*
 * Reads user, tenant, organization and permission data from the request's ClaimsIdentity, which
 * the constructor captures once, and keeps an inventory id on this instance that is set directly
 * or from the X-Inventory-Id header. The switch methods change the captured identity in place, so
 * later getters on the same instance return the new active tenant or organization. One lock guards
 * the inventory id and the reads and replacements of the active claims. HasClaim combines the
 * super-admin flag, the user id and the active tenant id into a cache key and checks the
 * permission list stored in the fusion cache.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Lorvevia.Core.CrossCuttingConcerns.Caching;
using Lorvevia.Core.DependencyResolvers;
using ZiggyCreatures.Caching.Fusion;

#endregion

namespace Lorvevia.Core.Services;

/// <summary>
///     Service for managing claims and tenant context within the application.
///     Thread-safe with concurrent access protection.
/// </summary>
public class ClaimService : IClaimService, IScopedService
{
    #region Fields

    /// <summary>
    /// Captured at construction and null when there is no HttpContext or the identity is not a
    /// ClaimsIdentity; each getter then falls back to its default value.
    /// </summary>
    private readonly ClaimsIdentity? _claimsIdentity;
    private readonly HttpContext? _context;
    /// <summary>
    /// Resolved from the request's service provider only for an authenticated request with a
    /// ClaimsIdentity, and left unassigned otherwise.
    /// </summary>
    private readonly IFusionCache _cacheManager;
    private readonly ILogger<ClaimService> _logger;
    /// <summary>
    /// Serialises access to InventoryId and the find, remove and add steps on the active tenant and
    /// organization claims within this instance.
    /// </summary>
    private readonly Lock _lockObject = new();

    #endregion

    #region Private Properties

    /// <summary>
    /// Null until SetInventoryId or a parsable header sets it, and GetActiveInventoryId reports
    /// null as 0.
    /// </summary>
    private long? InventoryId { get; set; }

    #endregion

    #region Public Constructors

    /// <inheritdoc />
    public ClaimService(IHttpContextAccessor httpContextAccessor, ILogger<ClaimService> logger)
    {
        _context = httpContextAccessor.HttpContext;
        _claimsIdentity = httpContextAccessor.HttpContext?.User.Identity as ClaimsIdentity;
        _logger = logger;

        if (_context?.User.Identity?.IsAuthenticated == true && _claimsIdentity != null)
        {
            // Each claim is logged as type=value, so a tenantIds claim with value 7 appears as
            // "tenantIds=7".
            var claims = _claimsIdentity.Claims.Select(selector: c => $"{c.Type}={c.Value}")
                .ToList();
            _logger.LogInformation(message: "ClaimService initialized with claims: {Claims}",
                string.Join(separator: ", ", claims));
            _cacheManager = _context.RequestServices.GetRequiredService<IFusionCache>();
        }
    }

    #endregion

    #region Public Methods

    /// <summary>
    ///     Gets the values of all claims of the given type.
    /// </summary>
    public List<string> Claims(string claimType) =>
        _claimsIdentity?.FindAll(type: claimType)
            .Select(selector: x => x.Value)
            .ToList() ?? [];

    /// <inheritdoc />
    public long GetUserId()
    {
        // A missing identity or NameIdentifier claim gives "0", so the result is 0; a non-numeric
        // claim value makes Convert.ToInt64 throw FormatException.
        var userId = _claimsIdentity?.Claims
            .FirstOrDefault(predicate: x => x.Type == ClaimTypes.NameIdentifier)?.Value ?? "0";

        return Convert.ToInt64(value: userId, provider: CultureInfo.InvariantCulture);
    }

    /// <inheritdoc />
    public List<long> GetTenantIds() =>
        _claimsIdentity?.Claims.Where(predicate: x => x.Type == "tenantIds")
            .Select(selector: x => Convert.ToInt64(value: x.Value, provider: CultureInfo.InvariantCulture))
            .ToList() ?? [];

    /// <inheritdoc />
    public long GetActiveTenantId()
    {
        using var scope = _lockObject.EnterScope();
        var claim = _claimsIdentity?.Claims.FirstOrDefault(predicate: x => x.Type == "activeTenantId");
        // A missing activeTenantId claim parses "0" to 0, and for an authenticated user the
        // warning below then logs every claim the identity carries.
        var activeTenantId = Convert.ToInt64(value: claim?.Value ?? "0", provider: CultureInfo.InvariantCulture);
        
        // Log when returning 0 for authenticated users (indicates a problem)
        if (activeTenantId == 0 && _context?.User.Identity?.IsAuthenticated == true)
        {
            _logger.LogWarning(message: "GetActiveTenantId returned 0 for authenticated user. Available claims: {Claims}",
                string.Join(separator: ", ", _claimsIdentity?.Claims.Select(c => $"{c.Type}={c.Value}") ?? Array.Empty<string>()));
        }
        
        _logger.LogInformation(message: "GetActiveTenantId returned: {TenantId} from claim: {ClaimValue}", activeTenantId, claim?.Value ?? "null");
        
        return activeTenantId;
    }


    /// <inheritdoc />
    public void SwitchTenant(long tenantId)
    {
        // Without an identity nothing is stored and the call only logs a warning.
        if (_claimsIdentity == null)
        {
            using var nullLockScope = _lockObject.EnterScope();
            _logger.LogWarning(message: "SwitchTenant called but ClaimsIdentity is null");
            return;
        }

        using var scope = _lockObject.EnterScope();
        // The old claim is removed before the new one is added because GetActiveTenantId reads the
        // first matching claim, so a value appended after the old one would be ignored.
        var activeTenantClaim = _claimsIdentity.Claims.FirstOrDefault(predicate: x => x.Type == "activeTenantId");
        var oldValue = activeTenantClaim?.Value ?? "null";
        
        if (activeTenantClaim != null)
            _claimsIdentity.RemoveClaim(claim: activeTenantClaim);

        // SwitchTenant(42) stores the invariant text "42", which GetActiveTenantId on this
        // instance parses back to 42.
        _claimsIdentity.AddClaim(
            new Claim(type: "activeTenantId",
                value: tenantId.ToString(provider: CultureInfo.InvariantCulture)));
        
        _logger.LogInformation(message: "SwitchTenant: Changed activeTenantId from {OldValue} to {NewValue}", 
            oldValue, tenantId);
    }

    /// <inheritdoc />
    public List<long> GetOrganizationIds() =>
        _claimsIdentity?.Claims.Where(predicate: x => x.Type == "organizationIds")
            .Select(selector: x => Convert.ToInt64(value: x.Value, provider: CultureInfo.InvariantCulture))
            .ToList() ?? [];

    /// <inheritdoc />
    public long GetActiveOrganizationId()
    {
        using var scope = _lockObject.EnterScope();
        // Uses the same "0" fallback as GetUserId, so a missing claim gives 0.
        var value = _claimsIdentity?.Claims
            .FirstOrDefault(predicate: x => x.Type == "activeOrganizationId")?.Value ?? "0";

        return Convert.ToInt64(value: value, provider: CultureInfo.InvariantCulture);
    }

    /// <inheritdoc />
    public void SwitchOrganization(long organizationId)
    {
        if (_claimsIdentity == null)
        {
            using var nullLockScope = _lockObject.EnterScope();
            _logger.LogWarning(message: "SwitchOrganization called but ClaimsIdentity is null");
            return;
        }

        using var scope = _lockObject.EnterScope();
        // Follows the same read, remove and add order as SwitchTenant, and for the same reason.
        var activeOrgClaim = _claimsIdentity.Claims.FirstOrDefault(predicate: x => x.Type == "activeOrganizationId");
        var oldValue = activeOrgClaim?.Value ?? "null";
        
        if (activeOrgClaim != null)
            _claimsIdentity.RemoveClaim(claim: activeOrgClaim);

        _claimsIdentity.AddClaim(
            new Claim(type: "activeOrganizationId",
                value: organizationId.ToString(provider: CultureInfo.InvariantCulture)));
        
        _logger.LogInformation(message: "SwitchOrganization: Changed activeOrganizationId from {OldValue} to {NewValue}", 
            oldValue, organizationId);
    }

    /// <inheritdoc />
    public void SetInventoryId(long id)
    {
        using var scope = _lockObject.EnterScope();
        InventoryId = id;
        // The hash code shows which instance holds the value, because a different instance would
        // still return 0 from GetActiveInventoryId.
        _logger.LogInformation(message: "SetInventoryId called with {InventoryId}, HashCode {HashCode}",
            id, GetHashCode());
    }

    /// <inheritdoc />
    public void SetInventoryContextFromHeader()
    {
        using var scope = _lockObject.EnterScope();
        try
        {
            var path = _context?.Request.Path.Value;
            // A path starting with /hub or /hc, in any letter case, leaves InventoryId unchanged.
            if (path != null && (path.StartsWith(value: "/hub", comparisonType: StringComparison.OrdinalIgnoreCase) ||
                                 path.StartsWith(value: "/hc", comparisonType: StringComparison.OrdinalIgnoreCase)))
            {
                return; // Skip for SignalR hubs and health checks
            }

            var headerValue = _context?.Request.Headers["X-Inventory-Id"]
                .FirstOrDefault();

            // A missing or empty header only logs a warning and keeps any InventoryId set earlier.
            if (string.IsNullOrEmpty(value: headerValue))
            {
                _logger.LogWarning(message: "No X-Inventory-Id header found");
                return;
            }

            // For example "15" sets InventoryId to 15, while "abc" logs a warning and keeps the
            // previous value.
            if (long.TryParse(s: headerValue, result: out var id))
            {
                InventoryId = id;
                _logger.LogInformation(message: "Parsed X-Inventory-Id: {InventoryId}", id);
            }
            else
            {
                _logger.LogWarning(message: "Failed to parse X-Inventory-Id header: {HeaderValue}",
                    headerValue);
            }
        }
        catch (Exception ex)
        {
            // Any exception is logged and swallowed, so callers carry on with whatever InventoryId
            // was already set.
            _logger.LogError(exception: ex, message: "Error reading X-Inventory-Id header");
        }
    }

    /// <inheritdoc />
    public long GetActiveInventoryId()
    {
        using var scope = _lockObject.EnterScope();
        _logger.LogInformation(message: "GetInventoryId called, returning {InventoryId}, HashCode {HashCode}", InventoryId,
            GetHashCode());
        return InventoryId ?? 0;
    }

    /// <inheritdoc />
    public bool GetIsSuperAdmin()
    {
        // With no HttpContext at all, the caller counts as super admin, which makes HasClaim
        // return true.
        if (_context == null) return true;
        var result = _claimsIdentity?.Claims.FirstOrDefault(predicate: x => x.Type == "isSuperAdmin")?.Value ?? "false";
        // Convert.ToBoolean accepts "true" or "false" in any case, and a missing claim gives
        // false; any other text throws FormatException.
        return Convert.ToBoolean(value: result, provider: CultureInfo.InvariantCulture);
    }

    /// <inheritdoc />
    public string GetTimeZone() => _claimsIdentity?.Claims.FirstOrDefault(predicate: x => x.Type == "timeZone")
        ?.Value ?? "Europe/Istanbul";

    /// <inheritdoc />
    public string GetName() => _claimsIdentity?.Claims
        .FirstOrDefault(predicate: x => x.Type == ClaimTypes.Name)?.Value ?? "";

    /// <inheritdoc />
    public string GetRemoteIpAddress() => _context?.Connection.RemoteIpAddress?.ToString() ?? "UnknownIp";

    /// <inheritdoc />
    public string GetUserAgent() => _context?.Request.Headers.UserAgent.ToString() ?? "Unknown";

    /// <inheritdoc />
    public bool HasClaim(string claim)
    {
        // A super admin is granted every claim before the user or tenant ids are read.
        if (GetIsSuperAdmin()) return true;

        var userId = GetUserId();
        var activeTenantId = GetActiveTenantId();
        // A 0 id means a missing identity or claim, so the claim is denied without a cache lookup.
        if (userId == 0 || activeTenantId == 0)
        {
            return false;
        }

        // For active tenant 5 and user 12 the key is the CacheKeys.TenantIdUserIdForClaim prefix
        // followed by "=5|12".
        var key = $"{CacheKeys.TenantIdUserIdForClaim}={activeTenantId}|{userId}";
        var claimsResult = _cacheManager.TryGet<IEnumerable<string>>(key);
        // A cache miss denies the claim, and a cached list matches only on an exact,
        // case-sensitive string.
        return claimsResult.HasValue && claimsResult.Value.Contains(claim);
    }


    #endregion
}
