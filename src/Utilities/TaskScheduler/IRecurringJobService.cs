using System;
using System.Linq.Expressions;

namespace Lorvevia.Core.Utilities.TaskScheduler
{
    /// <summary>
    /// Interface for recurring background job operations.
    /// </summary>
    public interface IRecurringJobService
    {
        /// <summary>
        /// Creates or updates a recurring job that will be invoked according to the specified cron expression.
        /// </summary>
        /// <param name="jobId">Job identifier</param>
        /// <param name="job">Expression tree representing a method call</param>
        /// <param name="cronExpression">CRON expression representing a schedule</param>
        void AddOrUpdate(string jobId, Expression<Action> job, string cronExpression);

        /// <summary>
        /// Removes a registered recurring job.
        /// </summary>
        /// <param name="jobId">Job identifier</param>
        void RemoveIfExists(string jobId);

        /// <summary>
        /// Triggers a recurring job that is registered with the specified identifier.
        /// </summary>
        /// <param name="jobId">Job identifier</param>
        void Trigger(string jobId);
    }
}
