/*
 * Carries a single optional time zone name.
 */
namespace Lorvevia.Core.Entities.Dtos
{
    public class TimezoneDto
    {
        public string? Timezone { get; set; }
    }
}
