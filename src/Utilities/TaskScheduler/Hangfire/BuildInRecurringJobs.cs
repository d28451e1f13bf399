using Castle.DynamicProxy;
using Lorvevia.Core.Entities.Concrete;
using System.Runtime.CompilerServices;

namespace Lorvevia.Core.Utilities.TaskScheduler.Hangfire;
/// <summary>
/// Declares no members, so creating an instance schedules no recurring jobs and carries no state or
/// configuration.
/// </summary>
public partial class BuildInRecurringJobs
{
}
