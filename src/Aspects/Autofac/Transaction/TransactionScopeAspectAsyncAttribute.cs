/*
 * Wraps intercepted calls in an ambient TransactionScope at ReadCommitted with the default
 * timeout, and completes it only when the call succeeds. Synchronous calls complete and dispose
 * the scope around Proceed. For asynchronous calls, Proceed returns a task, and the return value
 * is swapped for a wrapper that awaits it, completes on success and disposes either way. Async
 * flow is enabled so the ambient transaction follows awaited continuations. InterceptDbContext is
 * a separate static path: it uses an explicit database transaction on a DbContext from the root
 * provider instead of a scope.
 */
using Microsoft.EntityFrameworkCore;
using Lorvevia.Core.Utilities.Interceptors;
using Lorvevia.Core.Utilities.IoC;
using System;
using System.Threading.Tasks;
using System.Transactions;
using Castle.DynamicProxy;
using Lorvevia.Core.Settings;

namespace Lorvevia.Core.Aspects.Autofac.Transaction;

[AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method)]
public class TransactionScopeAspectAsyncAttribute : MethodInterceptionAttribute
{
    public TransactionScopeAspectAsyncAttribute()
    {
        Priority = LorveviaSettings.Priorities.TransactionScopeAspectAsyncPriority;
    }

    public static void InterceptDbContext(IInvocation invocation)
    {
        // Commits only after Proceed returns. Any exception rolls back and is rethrown, and the
        // using block disposes the transaction in both cases.
        using (var transaction = (ServiceTool.ServiceProvider.GetService(typeof(DbContext)) as DbContext).Database.BeginTransaction())
        {
            try
            {
                invocation.Proceed();
                transaction.Commit();
            }
            catch
            {
                transaction.Rollback();
                throw;
            }
        }
    }

    public override void InterceptSynchronous(IInvocation invocation)
    {
        var transactionOptions = new TransactionOptions
        {
            IsolationLevel = IsolationLevel.ReadCommitted,
            Timeout = TransactionManager.DefaultTimeout
        };

        // Required joins an ambient transaction that already exists, or starts a new one.
        var scope = new TransactionScope(TransactionScopeOption.Required, transactionOptions, TransactionScopeAsyncFlowOption.Enabled);
        try
        {
            invocation.Proceed();
            // Disposing a scope without Complete rolls it back, so an exception from Proceed
            // undoes the work.
            scope.Complete();
        }
        finally
        {
            scope.Dispose();
        }
    }

    public override void InterceptAsynchronous(IInvocation invocation)
    {
        var transactionOptions = new TransactionOptions
        {
            IsolationLevel = IsolationLevel.ReadCommitted,
            Timeout = TransactionManager.DefaultTimeout
        };

        // The scope is left open here and disposed when the returned task finishes, or at once when
        // the call throws before returning its task.
        var scope = new TransactionScope(TransactionScopeOption.Required, transactionOptions, TransactionScopeAsyncFlowOption.Enabled);

        try
        {
            invocation.Proceed();
        }
        catch
        {
            scope.Dispose();
            throw;
        }

        var task = (Task)invocation.ReturnValue;
        // The caller now awaits the wrapper. A faulted or cancelled task skips Complete, and
        // Dispose then rolls back.
        invocation.ReturnValue = CompleteOnSuccessAsync(task, scope);
    }

    public override void InterceptAsynchronous<TResult>(IInvocation invocation)
    {
        var transactionOptions = new TransactionOptions
        {
            IsolationLevel = IsolationLevel.ReadCommitted,
            Timeout = TransactionManager.DefaultTimeout
        };

        var scope = new TransactionScope(TransactionScopeOption.Required, transactionOptions, TransactionScopeAsyncFlowOption.Enabled);

        try
        {
            invocation.Proceed();
        }
        catch
        {
            scope.Dispose();
            throw;
        }

        // The returned value must be a Task<TResult>, or this cast throws.
        var task = (Task<TResult>)invocation.ReturnValue;
        invocation.ReturnValue = CompleteOnSuccessAsync(task, scope);
    }

    private static async Task CompleteOnSuccessAsync(Task task, TransactionScope scope)
    {
        try
        {
            // With async flow enabled, the ambient transaction is still current after the await,
            // even without the captured context.
            await task.ConfigureAwait(false);
            scope.Complete();
        }
        finally
        {
            scope.Dispose();
        }
    }

    private static async Task<TResult> CompleteOnSuccessAsync<TResult>(Task<TResult> task, TransactionScope scope)
    {
        try
        {
            // The result is returned only after Complete has run, so callers never see a value
            // from a rolled-back scope.
            var result = await task.ConfigureAwait(false);
            scope.Complete();
            return result;
        }
        finally
        {
            scope.Dispose();
        }
    }
}
