/*
 * One filter condition: property, operator and value, plus a logical joining operator and nested
 * SubFilters that form a tree.
 */
using Lorvevia.Core.Entities.Concrete;
using System.Collections.Generic;

namespace Lorvevia.Core.Entities;

public interface IFilterDescriptor
{
    string PropertyName { get; set; }
    string Operator { get; set; }
    object Value { get; set; }
    string LogicalOperator { get; set; }
    List<FilterDescriptor> SubFilters { get; set; }
}
