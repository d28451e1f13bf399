/*
 * Long-backed enum of three approaches, implicitly numbered 0 to 2. Each carries a display
 * description and an upper-snake GraphQL name for HotChocolate.
 */
using HotChocolate;
using System.ComponentModel.DataAnnotations;

namespace Lorvevia.Core.Enums;

public enum ApproachType : long
{
    [Display(Description = "Equitable Sharing")]
    [GraphQLName("EQUITABLE_SHARING")]
    EquitableSharing,

    [Display(Description = "Financial Control")]
    [GraphQLName("FINANCIAL_CONTROL")]
    FinancialControl,

    [Display(Description = "Operational Control")]
    [GraphQLName("OPERATIONAL_CONTROL")]
    OperationalControl
}
