using System.Reflection;
using Castle.DynamicProxy;
using Lorvevia.Core.Aspects.Autofac.Exception;

namespace Lorvevia.Core.Utilities.Interceptors;

public class AspectInterceptorSelector : IInterceptorSelector
{
    public IInterceptor[] SelectInterceptors(Type type, MethodInfo method, IInterceptor[] interceptors)
    {
        var classAttributes = type.GetCustomAttributes<MethodInterceptionBaseAttribute>(true).ToList();

        // The lookup is by name and parameter types, so each overload supplies its own attributes; a
        // generic method, whose parameter types differ from the interface's, falls back to the first
        // method with that name.
        var methodAttributes = (type.GetMethod(method.Name, method.GetParameters().Select(p => p.ParameterType).ToArray())
            ?? type.GetMethods().FirstOrDefault(x => x.Name == method.Name))?.GetCustomAttributes<MethodInterceptionBaseAttribute>(true);
        if (methodAttributes != null)
        {
            classAttributes.AddRange(methodAttributes);
        }

        // Exception logging is added for every method. OrderBy is stable, so equal priorities keep
        // class, then method, then exception-log order.
        classAttributes.Add(new ExceptionLogAspectAttribute());

        return classAttributes.OrderBy(x => x.Priority).Select(ai => new AsyncInterceptorAdapter(ai)).ToArray();
    }
}
