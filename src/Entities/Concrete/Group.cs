/*
 * Describes a tenant-scoped group: TenantId ties it to its Tenant, while UserGroups and
 * GroupClaims join it to users and operation claims through link entities.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Lorvevia.Core.Entities.Concrete;

public class Group : BaseEntity, ITenancy, ITrackable
{


    public string Name { get; set; }
    public string? Description { get; set; }
    public long TenantId { get; set; }
    public DateTime CreateDate { get; set; }
    public DateTime? UpdateDate { get; set; }

    public Tenant Tenant { get; set; }
    public ICollection<UserGroup>? UserGroups { get; set; }
    public ICollection<GroupClaim>? GroupClaims { get; set; }
}
