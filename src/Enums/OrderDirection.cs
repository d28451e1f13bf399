/*
 * Sort direction; Ascending is 0 and so is the default value.
 */
namespace Lorvevia.Core.Enums;

public enum OrderDirection
{
    Ascending,
    Descending
}
