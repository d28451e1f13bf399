using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Lorvevia.Core.Utilities.TaskScheduler
{
    /// <summary>
    /// Interface for background job service operations.
    /// </summary>
    public interface IJobService
    {
        // ==================== ENQUEUE METHODS ====================
        
        /// <summary>
        /// Creates a job based on a method call expression.
        /// </summary>
        /// <param name="methodCall">Method call expression</param>
        /// <returns>The identifier of the created job</returns>
        string Enqueue(Expression<Action> methodCall);

        /// <summary>
        /// Creates an async job based on a method call expression.
        /// </summary>
        /// <param name="methodCall">Method call expression</param>
        /// <returns>The identifier of the created job</returns>
        string Enqueue(Expression<Func<Task>> methodCall);

        /// <summary>
        /// Creates a job based on a method call expression with a generic type.
        /// </summary>
        /// <param name="methodCall">Method call expression</param>
        /// <typeparam name="T">Method call type</typeparam>
        /// <returns>The identifier of the created job</returns>
        string Enqueue<T>(Expression<Action<T>> methodCall);

        /// <summary>
        /// Creates an async job based on a method call expression with a generic type.
        /// </summary>
        /// <param name="methodCall">Method call expression</param>
        /// <typeparam name="T">Method call type</typeparam>
        /// <returns>The identifier of the created job</returns>
        string Enqueue<T>(Expression<Func<T, Task>> methodCall);

        // ==================== SCHEDULE METHODS ====================
        
        /// <summary>
        /// Creates a job based on a method call expression that will be invoked after the specified delay.
        /// </summary>
        /// <param name="methodCall">Method call expression</param>
        /// <param name="delay">Time delay</param>
        /// <returns>The identifier of the created job</returns>
        string Schedule(Expression<Action> methodCall, TimeSpan delay);

        /// <summary>
        /// Creates an async job based on a method call expression that will be invoked after the specified delay.
        /// </summary>
        /// <param name="methodCall">Method call expression</param>
        /// <param name="delay">Time delay</param>
        /// <returns>The identifier of the created job</returns>
        string Schedule(Expression<Func<Task>> methodCall, TimeSpan delay);

        /// <summary>
        /// Creates a job based on a method call expression that will be invoked at the specified datetime.
        /// </summary>
        /// <param name="methodCall">Method call expression</param>
        /// <param name="enqueueAt">Date and time for the invocation</param>
        /// <returns>The identifier of the created job</returns>
        string Schedule(Expression<Action> methodCall, DateTimeOffset enqueueAt);

        /// <summary>
        /// Creates an async job based on a method call expression that will be invoked at the specified datetime.
        /// </summary>
        /// <param name="methodCall">Method call expression</param>
        /// <param name="enqueueAt">Date and time for the invocation</param>
        /// <returns>The identifier of the created job</returns>
        string Schedule(Expression<Func<Task>> methodCall, DateTimeOffset enqueueAt);

        /// <summary>
        /// Creates a job based on a method call expression that will be invoked after the specified delay.
        /// </summary>
        /// <param name="methodCall">Method call expression</param>
        /// <param name="delay">Time delay</param>
        /// <typeparam name="T">Method call expression</typeparam>
        /// <returns>The identifier of the created job</returns>
        string Schedule<T>(Expression<Action<T>> methodCall, TimeSpan delay);

        /// <summary>
        /// Creates an async job based on a method call expression that will be invoked after the specified delay.
        /// </summary>
        /// <param name="methodCall">Method call expression</param>
        /// <param name="delay">Time delay</param>
        /// <typeparam name="T">Method call expression</typeparam>
        /// <returns>The identifier of the created job</returns>
        string Schedule<T>(Expression<Func<T, Task>> methodCall, TimeSpan delay);

        /// <summary>
        /// Creates a job based on a method call expression that will be invoked at the specified datetime.
        /// </summary>
        /// <param name="methodCall">Method call expression</param>
        /// <param name="enqueueAt">Date and time for the invocation</param>
        /// <typeparam name="T">Method call expression</typeparam>
        /// <returns>The identifier of the created job</returns>
        string Schedule<T>(Expression<Action<T>> methodCall, DateTimeOffset enqueueAt);

        /// <summary>
        /// Creates an async job based on a method call expression that will be invoked at the specified datetime.
        /// </summary>
        /// <param name="methodCall">Method call expression</param>
        /// <param name="enqueueAt">Date and time for the invocation</param>
        /// <typeparam name="T">Method call expression</typeparam>
        /// <returns>The identifier of the created job</returns>
        string Schedule<T>(Expression<Func<T, Task>> methodCall, DateTimeOffset enqueueAt);
        
        // ==================== DELETE/REQUEUE METHODS ====================
        
        /// <summary>
        /// Deletes a job with the specified identifier.
        /// </summary>
        /// <param name="jobId">Job identifier</param>
        /// <returns>True if the job was found and deleted; otherwise false</returns>
        bool Delete(string jobId);

        /// <summary>
        /// Deletes a job from the specified state.
        /// </summary>
        /// <param name="jobId">Job identifier</param>
        /// <param name="fromState">Current job state</param>
        /// <returns>True if the job was found and deleted; otherwise false</returns>
        bool Delete(string jobId, string fromState);

        /// <summary>
        /// Puts a job back to the enqueued state.
        /// </summary>
        /// <param name="jobId">Job identifier</param>
        /// <returns>True if the job was successfully requeued; otherwise false</returns>
        bool Requeue(string jobId);

        /// <summary>
        /// Puts a job back to the enqueued state only if the job was in the specified state.
        /// </summary>
        /// <param name="jobId">Job identifier</param>
        /// <param name="fromState">Current job state</param>
        /// <returns>True if the job was successfully requeued; otherwise false</returns>
        bool Requeue(string jobId, string fromState);
    }
}
