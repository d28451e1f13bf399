/*
 * Describes a tenant-owned organization with optional classification, address, a region-to-city
 * location chain, coordinates, contact and tax details, and a required responsible person. Every
 * location level has its own nullable ID, so any subset can be filled. The matching navigations
 * carry System.Text.Json's JsonIgnore, which keeps serialized output to IDs. Deactivation through
 * IsActive is separate from soft deletion through DeleteDate.
 */
using Lorvevia.Core.Enums;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace Lorvevia.Core.Entities.Concrete;

/// <summary>
/// Organization's table corresponding property
/// </summary>
public class Organization : BaseEntity, ITrackable, ISoftDelete
{
    // Required properties
    public long TenantId { get; set; }

    public string? Name { get; set; }

    // Nullable properties
    public OrganizationType? OrganizationType { get; set; }
    public PremisesOwnership? PremisesOwnership { get; set; }
    public BillType? BillType { get; set; }

    public string? Address { get; set; }

    public string? PostalCode { get; set; }

    // Location Information
    public long? RegionId { get; set; }
    public long? SubRegionId { get; set; }
    public long? CountryId { get; set; }
    public long? StateId { get; set; }
    public long? CityId { get; set; }

    // Geographic Coordinates
    public decimal? Longitude { get; set; }
    /// <summary>
    /// Latitude and Longitude are decimals here, while City and Country keep coordinates as
    /// strings.
    /// </summary>
    public decimal? Latitude { get; set; }

    // Contact Information
    public string? Phone { get; set; }

    public string? Email { get; set; }
    public string? WebSite { get; set; }

    public string? TaxOffice { get; set; }
    public string? TaxNo { get; set; }
    public int? FoundationYear { get; set; }
    public int? NumberOfEmployees { get; set; }
    /// <summary>
    /// A C# required member, so every object initializer that creates an Organization must set it
    /// or compilation fails.
    /// </summary>
    public required PersonInformation ResponsibleInformation { get; set; }



    // Status
    public bool IsActive { get; set; }

    // Navigation properties ------------------------------
    [JsonIgnore]
    public Tenant Tenant { get; set; }

    [JsonIgnore]
    public Region Region { get; set; }

    [JsonIgnore]
    public SubRegion SubRegion { get; set; }

    [JsonIgnore]
    public Country Country { get; set; }

    [JsonIgnore]
    public State State { get; set; }

    [JsonIgnore]
    public City City { get; set; }

    public DateTime CreateDate { get; set; }
    public DateTime? UpdateDate { get; set; }
    public DateTime? DeleteDate { get; set; }
}
