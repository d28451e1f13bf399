/*
 * Long-backed enum: EInvoice is 0 and EArchive is 1, each with display and GraphQL names.
 */
using HotChocolate;
using System.ComponentModel.DataAnnotations;

namespace Lorvevia.Core.Enums;

public enum BillType : long
{
    [Display(Description = "E-Invoice")]
    [GraphQLName("E_INVOICE")]
    EInvoice,

    [Display(Description = "E-Archive")]
    [GraphQLName("E_ARCHIVE")]
    EArchive,
}
