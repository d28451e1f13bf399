/*
 * Long-backed enum of six organization kinds, numbered 0 to 5 in declaration order. Each carries a
 * display description and an upper-snake GraphQL name used by HotChocolate.
 */
using HotChocolate;
using System.ComponentModel.DataAnnotations;

namespace Lorvevia.Core.Enums;

public enum OrganizationType : long
{
    /// <summary>
    /// Centre is 0, the default for an unset field.
    /// </summary>
    [Display(Description = "Centre")]
    [GraphQLName("CENTRE")]
    Centre,

    [Display(Description = "Branch")]
    [GraphQLName("BRANCH")]
    Branch,

    [Display(Description = "Point of Sale")]
    [GraphQLName("POINT_OF_SALE")]
    PointOfSale,

    [Display(Description = "Warehouse")]
    [GraphQLName("WAREHOUSE")]
    Warehouse,

    [Display(Description = "Production Facility")]
    [GraphQLName("PRODUCTION_FACILITY")]
    ProductionFacility,

    [Display(Description = "Other")]
    [GraphQLName("OTHER")]
    Other
}
