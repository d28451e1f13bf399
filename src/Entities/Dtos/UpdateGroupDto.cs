namespace Lorvevia.Core.Entities.Dtos
{
    /// <summary>
    /// Used for updating a group
    /// </summary>
    public class UpdateGroupDto : IDto
    {
        /// <summary>
        /// group name
        /// </summary>
        public string GroupName { get; set; }
    }
}
