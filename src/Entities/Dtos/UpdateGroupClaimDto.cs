namespace Lorvevia.Core.Entities.Dtos
{
    /// <summary>
    /// Used for updating a group claim
    /// </summary>
    public class UpdateGroupClaimDto : IDto
    {
        /// <summary>
        /// Group whose claim mappings are replaced by ClaimIds.
        /// </summary>
        public long GroupId { get; set; }
        /// <summary>
        /// OperationClaim identifiers to be mapped: map = true
        /// </summary>
        public long[] ClaimIds { get; set; }
    }
}
