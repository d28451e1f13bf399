namespace Lorvevia.Core.Entities.Dtos
{
    /// <summary>
    /// Used for updating a user claim
    /// </summary>
    public class UpdateUserClaimDto : IDto
    {
        /// <summary>
        /// User whose claim mappings are replaced by ClaimIds.
        /// </summary>
        public long UserId { get; set; }
        /// <summary>
        /// OperationClaim identifiers to be mapped: map = true
        /// </summary>
        public long[] ClaimIds { get; set; }
    }
}
