/*
 * Describes a country row, linked upward to an optional SubRegion and downward to its States and
 * Cities collections. Every column except Id is nullable, and Newtonsoft.Json writes each under
 * its own name with nulls left out, so a country holding only a name serializes to just Id and
 * Name. The three navigations carry JsonIgnore, which keeps serialization from following Country
 * to Cities and each City back to its Country.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Lorvevia.Core.Entities.Concrete;

/// <summary>
/// Country's table corresponding property
/// </summary>
public class Country : BaseEntity
{
    // Required properties
    /// <summary>
    /// Primary key.For more information please see the https://msdn.microsoft.com/en-us/library/system.componentmodel.dataannotations.keyattribute.aspx documentation.
    /// </summary>
    [Key]
    [JsonProperty("Id", NullValueHandling = NullValueHandling.Ignore)]
    public override long Id { get; set; }


    /// <summary>
    /// Nullable, so a country may exist with no subregion; the SubRegion navigation is then null.
    /// </summary>
    [JsonProperty("SubregionId", NullValueHandling = NullValueHandling.Ignore)]
    public long? SubregionId { get; set; }
    [JsonProperty("Name", NullValueHandling = NullValueHandling.Ignore)]
    public string? Name { get; set; }
    [JsonProperty("Iso3", NullValueHandling = NullValueHandling.Ignore)]
    public string? Iso3 { get; set; }
    [JsonProperty("Iso2", NullValueHandling = NullValueHandling.Ignore)]
    public string? Iso2 { get; set; }
    /// <summary>
    /// Held as text, so any leading zeros in a code stay exactly as stored rather than being lost
    /// to integer parsing.
    /// </summary>
    [JsonProperty("NumericCode", NullValueHandling = NullValueHandling.Ignore)]
    public string? NumericCode { get; set; }
    [JsonProperty("PhoneCode", NullValueHandling = NullValueHandling.Ignore)]
    public string? PhoneCode { get; set; }
    [JsonProperty("Capital", NullValueHandling = NullValueHandling.Ignore)]
    public string? Capital { get; set; }
    [JsonProperty("Currency", NullValueHandling = NullValueHandling.Ignore)]
    public string? Currency { get; set; }

    [JsonProperty("CurrencyName", NullValueHandling = NullValueHandling.Ignore)]
    public string? CurrencyName { get; set; }
    [JsonProperty("CurrencySymbol", NullValueHandling = NullValueHandling.Ignore)]
    public string? CurrencySymbol { get; set; }
    [JsonProperty("Tld", NullValueHandling = NullValueHandling.Ignore)]
    public string? Tld { get; set; }

    [JsonProperty("Native", NullValueHandling = NullValueHandling.Ignore)]
    public string? Native { get; set; }
    [JsonProperty("Nationality", NullValueHandling = NullValueHandling.Ignore)]
    public string? Nationality { get; set; }

    /// <summary>
    /// Coordinates are strings here, as in City, while Organization stores them as decimals.
    /// </summary>
    [JsonProperty("Latitude", NullValueHandling = NullValueHandling.Ignore)]
    public string? Latitude { get; set; }
    [JsonProperty("Longitude", NullValueHandling = NullValueHandling.Ignore)]
    public string? Longitude { get; set; }

    /// <summary>
    /// Emoji and EmojiU are separate nullable strings, so either can be set without the other.
    /// </summary>
    [JsonProperty("Emoji", NullValueHandling = NullValueHandling.Ignore)]
    public string? Emoji { get; set; }
    [JsonProperty("EmojiU", NullValueHandling = NullValueHandling.Ignore)]
    public string? EmojiU { get; set; }

    /// <summary>
    /// Timezones and Translations are each one string column; this class does not parse whatever
    /// structure they hold.
    /// </summary>
    [JsonProperty("Timezones", NullValueHandling = NullValueHandling.Ignore)]
    public string? Timezones { get; set; }

    [JsonProperty("Translations", NullValueHandling = NullValueHandling.Ignore)]
    public string? Translations { get; set; }

    [JsonProperty("WikiDataId", NullValueHandling = NullValueHandling.Ignore)]
    public string? WikiDataId { get; set; }

    // Navigation properties ------------------------------
    /// <summary>
    /// SubRegion's table corresponding property
    /// </summary>  
    [JsonIgnore]
    public SubRegion SubRegion { get; set; }

    /// <summary>
    /// State's table corresponding property
    /// </summary>  
    [JsonIgnore]
    public ICollection<State> States { get; set; }

    /// <summary>
    /// City's table corresponding property
    /// </summary>  
    [JsonIgnore]
    public ICollection<City> Cities { get; set; }
    //-----------------------------------------------------
}
