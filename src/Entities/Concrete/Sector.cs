/*
 * Describes a sector whose stored Name is marked translatable, with the translated text carried in
 * an unmapped TranslatedName that is never written to the database.
 */
using Lorvevia.Core.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace Lorvevia.Core.Entities.Concrete;

public class Sector : BaseEntity, ITrackable, ISoftDelete, ITranslatable
{
    [Translatable("TranslatedName")]
    public string Name { get; set; }  // Example: "Finance" (from LangKey)
    /// <summary>
    /// Init-only, so it can be set only while the object is being created, such as in an object
    /// initializer.
    /// </summary>
    [NotMapped]
    public string? TranslatedName { get; init; }  // Will be set by translation provider
    /// <summary>
    /// Associated tenant sectors
    /// </summary>
    [JsonIgnore]
    public ICollection<TenantSector>? TenantSectors { get; set; }
    public SectorType SectorType { get; set; }
    public DateTime CreateDate { get; set; }
    public DateTime? UpdateDate { get; set; }
    public DateTime? DeleteDate { get; set; }
}
