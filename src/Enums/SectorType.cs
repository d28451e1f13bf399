/*
 * Int-backed enum with Emission (0) and Taxonomy (1), each with a display description and a
 * GraphQL name.
 */
using HotChocolate;
using System.ComponentModel.DataAnnotations;

namespace Lorvevia.Core.Enums;

public enum SectorType
{
    [Display(Description = "Emission")]
    [GraphQLName("EMISSION")]
    Emission,
        
    [Display(Description = "Taxonomy")]
    [GraphQLName("TAXONOMY")]
    Taxonomy,
}
