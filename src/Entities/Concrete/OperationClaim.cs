/*
 * Describes a named operation claim that groups and users receive through the GroupClaims and
 * UserClaims link entities.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lorvevia.Core.Entities.Concrete;

public class OperationClaim : BaseEntity, ITrackable
{
    public OperationClaim() { }

    /// <summary>
    /// Sets the six descriptive fields only; CreateDate stays DateTime.MinValue and UpdateDate
    /// stays null unless assigned afterwards.
    /// </summary>
    public OperationClaim(string name, string alias, string description, string scope, string category, bool isSystemClaim)
    {
        this.Name = name;
        this.Alias = alias;
        this.Scope = scope;
        this.Category = category;
        this.Description = description;
        this.IsSystemClaim = isSystemClaim;
    }
    public string Scope { get; set; }

      public string Category { get; set; }
    public string Name { get; set; }
    public string Alias { get; set; }
    public string Description { get; set; }
    public bool IsSystemClaim { get; set; }   
    public DateTime CreateDate { get; set; }   
    public DateTime? UpdateDate { get; set; }

    /// <summary>
    /// This is System.Text.Json's attribute, so only that serializer skips the claim links.
    /// </summary>
    [JsonIgnore]
    public ICollection<GroupClaim>? GroupClaims { get; set; }


    [JsonIgnore]
    public ICollection<UserClaim>? UserClaims { get; set; }
}
