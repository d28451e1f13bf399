/*
 * Pairs a property name to sort on with a direction that may be null.
 */
using Lorvevia.Core.Enums;
using Lorvevia.Core.Entities.Concrete;

namespace Lorvevia.Core.Entities.Concrete
{
    public class OrderDescriptor : IOrderDescriptor
    {
        public string Property { get; set; }

        public OrderDirection? OrderDirection { get; set; }

    }
}
