/*
 * Gives aspects four hooks around an intercepted call, along a synchronous path and two
 * asynchronous ones, for Task and for Task of a result. Each hook is empty by default, so a
 * subclass overrides only the ones it needs. The asynchronous paths split the work: Start runs the
 * hook before the call and starts the call, and CompleteAsync wraps the returned task so the
 * remaining hooks follow its completion. Each path rethrows after OnException, so aspects see
 * failures without swallowing them.
 */
using Castle.DynamicProxy;

namespace Lorvevia.Core.Utilities.Interceptors;

/// <summary>
/// Runs OnBefore, then the call, then OnSuccess or OnException, then OnAfter. For a method that
/// returns a task, OnSuccess, OnException and OnAfter run when the task ends.
/// </summary>
public abstract class MethodInterceptionAttribute : MethodInterceptionBaseAttribute
{
    protected virtual void OnBefore(IInvocation invocation) { }

    protected virtual void OnAfter(IInvocation invocation) { }

    protected virtual void OnException(IInvocation invocation, Exception e) { }

    protected virtual void OnSuccess(IInvocation invocation) { }

    public override void InterceptSynchronous(IInvocation invocation)
    {
        OnBefore(invocation);
        try
        {
            invocation.Proceed();
            OnSuccess(invocation);
        }
        catch (Exception e)
        {
            OnException(invocation, e);
            // A bare throw keeps the original stack trace, so the caller sees the same exception.
            throw;
        }
        finally
        {
            OnAfter(invocation);
        }
    }

    public override void InterceptAsynchronous(IInvocation invocation)
    {
        Start(invocation);
        // The proxy's return value is replaced by the wrapping task, so the caller's await also
        // waits for the hooks.
        invocation.ReturnValue = CompleteAsync(invocation, (Task)invocation.ReturnValue);
    }

    public override void InterceptAsynchronous<TResult>(IInvocation invocation)
    {
        Start(invocation);
        invocation.ReturnValue = CompleteAsync(invocation, (Task<TResult>)invocation.ReturnValue);
    }

    /// <summary>
    /// Runs OnBefore and starts the call; a call that throws before returning its task ends here.
    /// </summary>
    private void Start(IInvocation invocation)
    {
        OnBefore(invocation);
        try
        {
            invocation.Proceed();
        }
        catch (Exception e)
        {
            OnException(invocation, e);
            // OnAfter has to run here because there is no task for CompleteAsync to finish.
            OnAfter(invocation);
            throw;
        }
    }

    private async Task CompleteAsync(IInvocation invocation, Task task)
    {
        try
        {
            // ConfigureAwait(false) means the later hooks may run on a thread-pool thread rather
            // than in the caller's context.
            await task.ConfigureAwait(false);
            OnSuccess(invocation);
        }
        catch (Exception e)
        {
            OnException(invocation, e);
            throw;
        }
        finally
        {
            OnAfter(invocation);
        }
    }

    private async Task<TResult> CompleteAsync<TResult>(IInvocation invocation, Task<TResult> task)
    {
        try
        {
            var result = await task.ConfigureAwait(false);
            OnSuccess(invocation);
            return result;
        }
        catch (Exception e)
        {
            OnException(invocation, e);
            throw;
        }
        finally
        {
            OnAfter(invocation);
        }
    }
}
