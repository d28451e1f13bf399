using Lorvevia.Core.Entities;

namespace Lorvevia.Core.Utilities.Interceptors;

/// <summary>
/// The properties of one entity that a save changes, each with its original and current value.
/// </summary>
public class PropertyChangeSnapshot
{
    private readonly Dictionary<string, (object? OriginalValue, object? CurrentValue)> _changes = new();

    public PropertyChangeSnapshot(IEntity entity)
    {
        Entity = entity;
    }

    public IEntity Entity { get; }

    public IReadOnlyDictionary<string, (object? OriginalValue, object? CurrentValue)> Changes => _changes;

    public bool HasChanges => _changes.Count > 0;

    public void AddChange(string propertyName, object? originalValue, object? currentValue)
    {
        _changes[propertyName] = (originalValue, currentValue);
    }
}
