/*
 * Selects a claim by Id and carries optional new Alias and Description.
 */
namespace Lorvevia.Core.Entities.Dtos
{
    public class UpdateOperationClaimDto : IDto
    {
        public long Id { get; set; }
        public string? Alias { get; set; }
        public string? Description { get; set; }
    }
}
