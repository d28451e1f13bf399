namespace Lorvevia.Core.Entities.Dtos
{
    /// <summary>
    /// Used for updating users of the group
    /// </summary>
    public class UpdateUserGroupByGroupIdDto : IDto
    {
        /// <summary>
        /// group identifier
        /// </summary>
        public long GroupId { get; set; }

        /// <summary>
        /// User identifiers to be mapped
        /// </summary>
        public long[] UserIds { get; set; }
    }
}
