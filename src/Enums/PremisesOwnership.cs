/*
 * Long-backed enum: Tenant (0) or PropertyOwner (1), each with display and GraphQL names.
 */
using HotChocolate;
using System.ComponentModel.DataAnnotations;

namespace Lorvevia.Core.Enums;

public enum PremisesOwnership : long
{
    [Display(Description = "Tenant")]
    [GraphQLName("TENANT")]
    Tenant,

    [Display(Description = "Property Owner")]
    [GraphQLName("PROPERTY_OWNER")]
    PropertyOwner
}
