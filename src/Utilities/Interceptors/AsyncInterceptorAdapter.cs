/*
 * Routes each intercepted proxy call to an async-aware interceptor based on the target method's
 * return type. Task goes to the asynchronous handler, Task<T> goes to its generic form found by
 * reflection, and every other return type goes to the synchronous handler. The adapter holds only
 * the wrapped interceptor and keeps no per-call state.
 */
using System.Reflection;
using System.Threading.Tasks;
using Castle.DynamicProxy;

namespace Lorvevia.Core.Utilities.Interceptors;

public class AsyncInterceptorAdapter : IInterceptor
{
    private readonly IAsyncInterceptor _asyncInterceptor;

    public AsyncInterceptorAdapter(IAsyncInterceptor asyncInterceptor)
    {
        _asyncInterceptor = asyncInterceptor;
    }

    public void Intercept(IInvocation invocation)
    {
        var returnType = invocation.Method.ReturnType;

        if (returnType == typeof(Task))
        {
            _asyncInterceptor.InterceptAsynchronous(invocation);
        }
        else if (returnType.IsGenericType &&
                 returnType.GetGenericTypeDefinition() == typeof(Task<>))
        {
            // For Task<int> this is int, so the call below becomes InterceptAsynchronous<int>.
            var resultType = returnType.GetGenericArguments()[0];
            var method = _asyncInterceptor.GetType()
                .GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(m => m.Name == nameof(_asyncInterceptor.InterceptAsynchronous)
                                     && m.IsGenericMethodDefinition
                                     && m.GetGenericArguments().Length == 1
                                     && m.GetParameters().Length == 1);
            if (method != null)
            {
                // DoNotWrapExceptions lets an exception from the interceptor surface as it is,
                // instead of inside a TargetInvocationException.
                method.MakeGenericMethod(resultType).Invoke(_asyncInterceptor, BindingFlags.DoNotWrapExceptions, null, [invocation], null);
            }
            else
            {
                _asyncInterceptor.InterceptAsynchronous(invocation);
            }
        }
        else
        {
            _asyncInterceptor.InterceptSynchronous(invocation);
        }
    }
}
