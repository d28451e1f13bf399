/*
 * Describes a city row tied to its state through StateId and to its country through CountryId.
 * Newtonsoft.Json writes each scalar column under its own name and drops null strings. The State
 * and Country navigations carry JsonIgnore, so a serialized city holds only its own columns and
 * foreign keys, and never walks into the related rows or back through Country.Cities.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace Lorvevia.Core.Entities.Concrete;

/// <summary>
/// City's table corresponding property
/// </summary>
public class City : BaseEntity
{
    // Required properties
    /// <summary>
    /// Primary key.For more information please see the https://msdn.microsoft.com/en-us/library/system.componentmodel.dataannotations.keyattribute.aspx documentation.
    /// </summary>
    [Key]
    [JsonProperty("Id", NullValueHandling = NullValueHandling.Ignore)]
    public override long Id { get; set; }

    /// <summary>
    /// A long is never null, so the Ignore setting never drops this key or CountryId when writing
    /// JSON.
    /// </summary>
    [JsonProperty("StateId", NullValueHandling = NullValueHandling.Ignore)]
    public long StateId { get; set; }

    [JsonProperty("CountryId", NullValueHandling = NullValueHandling.Ignore)]
    public long CountryId { get; set; }

    [JsonProperty("Name", NullValueHandling = NullValueHandling.Ignore)]
    public string Name { get; set; }

    [JsonProperty("StateCode", NullValueHandling = NullValueHandling.Ignore)]
    public string StateCode { get; set; }

    [JsonProperty("CountryCode", NullValueHandling = NullValueHandling.Ignore)]
    public string CountryCode { get; set; }

    /// <summary>
    /// Latitude and Longitude are kept as text, unlike Organization's decimal coordinates, so
    /// copying between the two needs a parse.
    /// </summary>
    [JsonProperty("Latitude", NullValueHandling = NullValueHandling.Ignore)]
    public string Latitude { get; set; }

    [JsonProperty("Longitude", NullValueHandling = NullValueHandling.Ignore)]
    public string Longitude { get; set; }

    [JsonProperty("WikiDataId", NullValueHandling = NullValueHandling.Ignore)]
    public string WikiDataId { get; set; }

    // Navigation properties ------------------------------
    /// <summary>
    /// State's table corresponding property
    /// </summary>  
    [JsonIgnore]
    public State State { get; set; }

    /// <summary>
    /// Country's table corresponding property
    /// </summary>  
    [JsonIgnore]
    public Country Country { get; set; }
    //-----------------------------------------------------
}
