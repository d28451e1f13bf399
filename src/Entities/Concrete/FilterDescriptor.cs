namespace Lorvevia.Core.Entities.Concrete;

/// <summary>
/// One condition on a property, or, when SubFilters is set, a group of conditions. LogicalOperator
/// joins it to the conditions before it.
/// </summary>
public class FilterDescriptor : IFilterDescriptor
{
    public string PropertyName { get; set; }
    public string Operator { get; set; }
    public object Value { get; set; }
    public string LogicalOperator { get; set; } = "AND";
    public List<FilterDescriptor> SubFilters { get; set; }
}
