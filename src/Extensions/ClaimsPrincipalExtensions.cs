/*
 * Writes user facts into a claim collection under fixed claim type names and reads them back from
 * a ClaimsPrincipal as strings, longs or a bool. The Add methods and the Get methods share those
 * type names, so a value is only found if it was written under the same name. For example,
 * AddTenantIds writes "tenantIds", which GetTenantIds then parses.
 */
using System.Security.Claims;

namespace Lorvevia.Core.Extensions;

public static class ClaimsPrincipalExtensions
{
    /// <summary>
    /// Returns null when the principal is null. Otherwise it returns the values of every claim of
    /// the given type, in the principal's order, or an empty list when there are none.
    /// </summary>
    public static List<string> Claims(this ClaimsPrincipal claimsPrincipal, string claimType)
    {
        if (claimsPrincipal == null)
        {
            return null;
        }

        return claimsPrincipal.FindAll(claimType).Select(x => x.Value).ToList();
    }

    public static List<string> ClaimRoles(this ClaimsPrincipal claimsPrincipal)
    {
        if (claimsPrincipal == null)
        {
            return null;
        }

        // Reads ClaimTypes.Role, the type AddRoles writes, so roles added there come back here.
        return Claims(claimsPrincipal, ClaimTypes.Role);
    }

    public static void AddEmail(this ICollection<Claim> claims, string email)
    {
        claims.Add(new("email", email));
    }

    public static void AddName(this ICollection<Claim> claims, string name)
    {
        claims.Add(new(ClaimTypes.Name, name));
    }

    public static void AddNameIdentifier(this ICollection<Claim> claims, string nameIdentifier)
    {
        claims.Add(new(ClaimTypes.NameIdentifier, nameIdentifier));
    }

    public static void AddIsSuperAdmin(this ICollection<Claim> claims, bool isSuperAdmin)
    {
        // bool.ToString yields "True" or "False", and GetIsSuperAdmin parses either one back.
        claims.Add(new("isSuperAdmin", isSuperAdmin.ToString()));
    }

    public static void AddNameUniqueIdentifier(this ICollection<Claim> claims, string nameUniqueIdentifier)
    {
        claims.Add(new(ClaimTypes.SerialNumber, nameUniqueIdentifier));
    }

    public static void AddRoles(this ICollection<Claim> claims, string[] roles)
    {
        // Each role becomes its own claim, so three roles give three Role claims rather than one
        // joined value.
        roles.ToList().ForEach(role =>
        {
            claims.Add(new(ClaimTypes.Role, role));
        });
    }

    public static void AddTenantIds(this ICollection<Claim> claims, string tenantId)
    {
        claims.Add(new("tenantIds", tenantId));
    }

    public static void AddOrganizationIds(this ICollection<Claim> claims, string organizationId)
    {
        claims.Add(new("organizationIds", organizationId));
    }

    public static void AddTimeZone(this ICollection<Claim> claims, string timeZone)
    {
        claims.Add(new("timeZone", timeZone));
    }
    /// <summary>
    /// This method and the next extend List&lt;Claim&gt;, not ICollection&lt;Claim&gt; like the
    /// other Add methods.
    /// </summary>
    public static void AddActiveTenantId(this List<Claim> claims, string tenantId)
    {
        claims.Add(new("activeTenantId", tenantId));
    }
    public static void AddActiveOrganizationId(this List<Claim> claims, string organizationId)
    {
        claims.Add(new("activeOrganizationId", organizationId));
    }

    /// <summary>
    /// Collects every "tenantIds" claim, since AddTenantIds adds one claim per call. Values are
    /// parsed with the invariant culture, and a non-numeric value throws FormatException.
    /// </summary>
    public static List<long> GetTenantIds(this ClaimsPrincipal principal)
    {
        return principal.Claims
          .Where(x => x.Type == "tenantIds")
           .Select(x => Convert.ToInt64(x.Value, System.Globalization.CultureInfo.InvariantCulture))
          .ToList();
    }

    public static long GetActiveTenantId(this ClaimsPrincipal principal)
    {
        // A missing "activeTenantId" claim falls back to "0", so the result is 0 rather than an
        // exception.
        return Convert.ToInt64(principal.Claims
          .FirstOrDefault(x => x.Type == "activeTenantId")?.Value ?? "0", System.Globalization.CultureInfo.InvariantCulture);
    }

    public static bool GetIsSuperAdmin(this ClaimsPrincipal principal)
    {
        // A missing claim reads as "false". Parsing ignores case, so "True" gives true.
        return Convert.ToBoolean(principal.Claims
          .FirstOrDefault(x => x.Type == "isSuperAdmin")?.Value ?? "false", System.Globalization.CultureInfo.InvariantCulture);
    }
}
