using Castle.DynamicProxy;

namespace Lorvevia.Core.Utilities.Interceptors;

/// <summary>
/// An aspect put on a class or method. AspectInterceptorSelector orders the aspects of a call by
/// Priority, lowest first, so the lowest runs outermost.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true, Inherited = true)]
public abstract class MethodInterceptionBaseAttribute : Attribute, IAsyncInterceptor
{
    public int Priority { get; set; }

    public abstract void InterceptSynchronous(IInvocation invocation);

    public abstract void InterceptAsynchronous(IInvocation invocation);

    public abstract void InterceptAsynchronous<TResult>(IInvocation invocation);
}
