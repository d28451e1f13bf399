/*
 * The text each logger throws when its configuration section is missing.
 */
namespace Lorvevia.Core.Utilities.Messages;

public static class SerilogMessages
{
    public const string NullOptionsMessage = "The logger's configuration section is missing.";
}
