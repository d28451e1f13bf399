namespace Lorvevia.Core.Settings;

/// <summary>
/// Addresses of the user interface and the API, added to e-mail models as UiUrl and ApiUrl.
/// </summary>
public class AppSettings
{
    public string UiUrl { get; set; }
    public string ApiUrl { get; set; }
}
