using Castle.DynamicProxy;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Lorvevia.Core.Utilities.Interceptors;
using Lorvevia.Core.Utilities.IoC;

namespace Lorvevia.Core.Aspects.Autofac.Exception;

/// <summary>
/// Logs an exception of the intercepted method with the method's name, then lets it go on.
/// </summary>
public class ExceptionLogAspectAttribute : MethodInterceptionAttribute
{
    protected override void OnException(IInvocation invocation, System.Exception e)
    {
        var logger = ServiceTool.ServiceProvider?.GetService<ILogger<ExceptionLogAspectAttribute>>();
        logger?.LogError(e, "Exception in {Method}", $"{invocation.Method.DeclaringType?.FullName}.{invocation.Method.Name}");
    }
}
