/*
 * Entity change states with explicit values; None (0) is the default.
 */
using Lorvevia.Core.Entities;

namespace Lorvevia.Core.Enums;

public enum EnumState
{
    None = 0,
    Create = 1,
    Update = 2,
    Delete = 3
}
