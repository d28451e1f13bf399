namespace Lorvevia.Core.Utilities.TaskScheduler.Hangfire
{
    /// <summary>
    /// Empty holder with no state or dependencies; it defines no recurring jobs.
    /// </summary>
    public partial class BuildInRecurringJobs
    {
    }
}
