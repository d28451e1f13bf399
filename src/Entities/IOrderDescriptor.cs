/*
 * One sort key: a property name plus an optional direction, which may be null.
 */
using Lorvevia.Core.Enums;

namespace Lorvevia.Core.Entities;

public interface IOrderDescriptor
{
    string Property { get; set; }

    OrderDirection? OrderDirection { get; set; }
}
