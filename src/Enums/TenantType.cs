/*
 * Long-backed enum of nine legal entity forms for tenants, implicitly numbered from 0
 * (SoleProprietorship) to 8 (Association) in declaration order.
 */
using HotChocolate;
using System.ComponentModel.DataAnnotations;

namespace Lorvevia.Core.Enums;

public enum TenantType : long
{
    /// <summary>
    /// Each member pairs a display description with an upper-snake GraphQL name. The GraphQL name
    /// replaces hyphens and spaces with underscores, as in CO_OPERATIVE_COMPANY.
    /// </summary>
    [Display(Description = "Sole Proprietorship")]
    [GraphQLName("SOLE_PROPRIETORSHIP")]
    SoleProprietorship,
        
    [Display(Description = "Limited Company")]
    [GraphQLName("LIMITED_COMPANY")]
    LimitedCompany,

    [Display(Description = "Joint Stock Company")]
    [GraphQLName("JOINT_STOCK_COMPANY")]
    JointStockCompany,

    [Display(Description = "Collective Company")]
    [GraphQLName("COLLECTIVE_COMPANY")]
    CollectiveCompany,
        
    [Display(Description = "Limited Partnership")]
    [GraphQLName("LIMITED_PARTNERSHIP")]
    LimitedPartnership,
        
    [Display(Description = "Co-Operative Company")]
    [GraphQLName("CO_OPERATIVE_COMPANY")]
    CoOperativeCompany,
        
    [Display(Description = "Government Agency")]
    [GraphQLName("GOVERNMENT_AGENCY")]
    GovernmentAgency,
        
    [Display(Description = "Foundation")]
    [GraphQLName("FOUNDATION")]
    Foundation,
        
    /// <summary>
    /// Association is 8; adding members before it would shift the numbers of every member after the
    /// insertion point.
    /// </summary>
    [Display(Description = "Association")]
    [GraphQLName("ASSOCIATION")]
    Association,
}
