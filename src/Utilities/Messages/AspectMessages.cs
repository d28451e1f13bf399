/*
 * Holds the aspects' error message for a type that is not a validator.
 */
namespace Lorvevia.Core.Utilities.Messages;

public static class AspectMessages
{
    public const string WrongValidationType = "This is not a validation class.";
}
