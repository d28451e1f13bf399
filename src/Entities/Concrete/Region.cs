using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Lorvevia.Core.Entities.Concrete;

/// <summary>
/// Region's table corresponding property
/// </summary>
public class Region : BaseEntity
{
    // Required properties
    [Key]
    [JsonProperty("Id", NullValueHandling = NullValueHandling.Ignore)]
    public override long Id { get; set; }

    /// <summary>
    /// Non-nullable name, but it is still left out of the JSON when null.
    /// </summary>
    [JsonProperty("Name", NullValueHandling = NullValueHandling.Ignore)]
    public string Name { get; set; }

    [JsonProperty("Translations", NullValueHandling = NullValueHandling.Ignore)]
    public string? Translations { get; set; }

    /// <summary>
    /// Optional external identifier.
    /// </summary>
    [JsonProperty("WikiDataId", NullValueHandling = NullValueHandling.Ignore)]
    public string? WikiDataId { get; set; }  // if collected from API

    // Navigation properties ------------------------------
    /// <summary>
    /// SubRegion's table corresponding property
    /// </summary>  
    [JsonIgnore]
    public ICollection<SubRegion> SubRegions { get; set; }
    //-----------------------------------------------------
}
