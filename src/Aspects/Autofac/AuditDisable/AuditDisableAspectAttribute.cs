/*
 * Turns auditing off on every IAuditDisableable found for an intercepted call and puts each one's
 * previous flag back afterwards. Contexts come from the call's arguments first. Only when none are
 * found does it try the current HTTP request's services, then the provider held by ServiceTool.
 * The synchronous path restores in a finally block. The async paths hand the caller a wrapper task
 * that restores once the original task ends, and they restore at once if starting the call throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Castle.DynamicProxy;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using LorveVia.Audit.Core.Abstracts;
using Lorvevia.Core.Utilities.Interceptors;
using Lorvevia.Core.Utilities.IoC;

namespace Lorvevia.Core.Aspects.Autofac.AuditDisable
{
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method)]
    public class AuditDisableAspectAttribute : MethodInterceptionAttribute
    {
        public AuditDisableAspectAttribute()
        {
            Priority = 1;
        }

        public override void InterceptSynchronous(IInvocation invocation)
        {
            // Find all IAuditDisableable contexts
            var dbContexts = GetAuditDisableableContexts(invocation);
            
            // Store original states and disable audit
            var originalStates = new Dictionary<IAuditDisableable, bool>();
            try
            {
                foreach (var context in dbContexts)
                {
                    // The old value is captured before the flag is set, so a context that was
                    // already disabled on entry (true) goes back to true rather than false, and
                    // nested uses keep the outer state.
                    originalStates[context] = context.IsAuditDisabled;
                    context.IsAuditDisabled = true;
                }

                // Execute method
                invocation.Proceed();
            }
            finally
            {
                // Restore original states
                foreach (var kvp in originalStates)
                {
                    // This runs whether Proceed returned normally or threw, so auditing is never
                    // left switched off by a failed call.
                    kvp.Key.IsAuditDisabled = kvp.Value;
                }
            }
        }

        /// <summary>
        /// A finally block cannot be used here, because Proceed returns as soon as the task exists.
        /// Restoring then would re-enable auditing while the async work is still running.
        /// </summary>
        public override void InterceptAsynchronous(IInvocation invocation)
        {
            var dbContexts = GetAuditDisableableContexts(invocation);
            var originalStates = new Dictionary<IAuditDisableable, bool>();
            
            try
            {
                // Store original states and disable audit
                foreach (var context in dbContexts)
                {
                    originalStates[context] = context.IsAuditDisabled;
                    context.IsAuditDisabled = true;
                }

                // Execute method
                invocation.Proceed();
                
                // For async methods, we need to keep audit disabled until completion
                var task = (Task)invocation.ReturnValue;
                // Replacing ReturnValue makes the caller await the wrapper instead. The restore
                // then happens after the original task succeeds, faults or is cancelled.
                invocation.ReturnValue = RestoreOnCompletionAsync(task, dbContexts, originalStates);
            }
            catch
            {
                // Restore on exception
                RestoreStates(dbContexts, originalStates);
                // This catch covers only exceptions thrown synchronously by Proceed or by the
                // cast. Failures inside the task are handled by the wrapper's finally.
                throw;
            }
        }

        /// <summary>
        /// Same flow as the non-generic overload, for Task&lt;TResult&gt;. The wrapper passes the
        /// original result through unchanged.
        /// </summary>
        public override void InterceptAsynchronous<TResult>(IInvocation invocation)
        {
            var dbContexts = GetAuditDisableableContexts(invocation);
            var originalStates = new Dictionary<IAuditDisableable, bool>();
            
            try
            {
                // Store original states and disable audit
                foreach (var context in dbContexts)
                {
                    originalStates[context] = context.IsAuditDisabled;
                    context.IsAuditDisabled = true;
                }

                // Execute method
                invocation.Proceed();
                
                // For async methods, we need to keep audit disabled until completion
                var task = (Task<TResult>)invocation.ReturnValue;
                invocation.ReturnValue = RestoreOnCompletionAsync(task, dbContexts, originalStates);
            }
            catch
            {
                // Restore on exception
                RestoreStates(dbContexts, originalStates);
                throw;
            }
        }

        /// <summary>
        /// Arguments are scanned in order, and repeats are dropped using Contains, which relies on
        /// the context's equality. Null arguments fail the type pattern and are skipped.
        /// </summary>
        private static List<IAuditDisableable> GetAuditDisableableContexts(IInvocation invocation)
        {
            var dbContexts = new List<IAuditDisableable>();

            // Search all method parameters to find IAuditDisableable implementations
            foreach (var argument in invocation.Arguments)
            {
                if (argument is IAuditDisableable context && !dbContexts.Contains(context))
                {
                    dbContexts.Add(context);
                }
            }

            // If no contexts were found in parameters, try to get from ServiceProvider
            if (dbContexts.Count == 0 && ServiceTool.ServiceProvider != null)
            {
                // This fallback is used only when no argument matched, so contexts passed
                // explicitly take precedence over resolved ones.
                var contextFromScope = GetDbContextFromCurrentScope(ServiceTool.ServiceProvider);
                if (contextFromScope != null && !dbContexts.Contains(contextFromScope))
                {
                    dbContexts.Add(contextFromScope);
                }
            }

            return dbContexts;
        }

        /// <summary>
        /// Current scope/user scope içindeki IAuditDisableable context'i döndürür
        /// </summary>
        private static IAuditDisableable? GetDbContextFromCurrentScope(IServiceProvider serviceProvider)
        {
            // Any exception from the accessor or the request services is swallowed, so the
            // root-provider lookup below still runs.
            try
            {
                // HttpContext varsa, RequestServices içinden al
                var httpContextAccessor = serviceProvider.GetService<IHttpContextAccessor>();
                if (httpContextAccessor?.HttpContext?.RequestServices is IServiceProvider requestServices)
                {
                    var context = requestServices.GetService<IAuditDisableable>();
                    // A null from the request scope is not returned. It falls through to the root
                    // provider instead.
                    if (context != null)
                        return context;
                }
            }
            catch
            {
            }

            // HttpContext yoksa (Hangfire, background job), ServiceProvider'dan direkt al
            return serviceProvider.GetService<IAuditDisableable>();
        }

        private static async Task RestoreOnCompletionAsync(Task task, List<IAuditDisableable> dbContexts, Dictionary<IAuditDisableable, bool> originalStates)
        {
            try
            {
                // ConfigureAwait(false) means the restore continuation does not need to resume on
                // a captured synchronization context.
                await task.ConfigureAwait(false);
            }
            finally
            {
                RestoreStates(dbContexts, originalStates);
            }
        }

        private static async Task<TResult> RestoreOnCompletionAsync<TResult>(Task<TResult> task, List<IAuditDisableable> dbContexts, Dictionary<IAuditDisableable, bool> originalStates)
        {
            try
            {
                // Awaiting rethrows the task's exception or cancellation to the caller after the
                // finally block has restored the flags.
                return await task.ConfigureAwait(false);
            }
            finally
            {
                RestoreStates(dbContexts, originalStates);
            }
        }

        /// <summary>
        /// Contexts with a recorded value get that value back. Any context missing from the
        /// dictionary, such as one not yet reached when the capture loop threw, is set to false.
        /// </summary>
        private static void RestoreStates(List<IAuditDisableable> dbContexts, Dictionary<IAuditDisableable, bool> originalStates)
        {
            foreach (var context in dbContexts)
            {
                if (originalStates.TryGetValue(context, out var originalState))
                {
                    context.IsAuditDisabled = originalState;
                }
                else
                {
                    context.IsAuditDisabled = false;
                }
            }
        }
    }
}
