/*
 * Carries a user's editable profile fields keyed by UserId. Gender is a plain int, and BirthDate
 * is not nullable, so an unset BirthDate is DateOnly.MinValue.
 */
using System;

namespace Lorvevia.Core.Entities.Dtos
{
    public class UpdateUserDto: IDto
    {
        public long UserId { get; set; }
        public string Email { get; set; }
        public int  Gender { get; set; }
        public string? FullName { get; set; }
        public string? MobilePhones { get; set; }
        public DateOnly BirthDate { get; set; }
        public string Language { get; set; }
        public string TimeZone { get; set; }
        public string? Address { get; set; }
        public string? Notes { get; set; }
        public bool Status { get; set; }
    }
}
