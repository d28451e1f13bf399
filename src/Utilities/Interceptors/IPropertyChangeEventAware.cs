/*
 * Lets an object receive a PropertyChangeSnapshot through a setter method.
 */
namespace Lorvevia.Core.Utilities.Interceptors;

public interface IPropertyChangeEventAware
{
    void SetPropertyChanges(PropertyChangeSnapshot snapshot);
}
