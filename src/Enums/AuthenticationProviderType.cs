/*
 * Kinds of authenticated principal; Unknown is 0, which is the default value.
 */
using Lorvevia.Core.Entities;

namespace Lorvevia.Core.Enums;

public enum AuthenticationProviderType
{
    Unknown,
    Person,
    Staff,
    Agent
}
