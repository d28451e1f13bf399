namespace Lorvevia.Core.Settings;

/// <summary>
/// The message broker to use, one of BrokerTypes, and its connection settings.
/// </summary>
public class MessageBrokerOptions
{
    public string BrokerType { get; set; }
    public RabbitMqOptions RabbitMq { get; set; }
}

public class RabbitMqOptions
{
    public string Host { get; set; }
    public string Username { get; set; }
    public string Password { get; set; }
    public string VirtualHost { get; set; } = "/";
}
