using Castle.DynamicProxy;
using Hangfire.Storage;
using Lorvevia.Core.CrossCuttingConcerns.Enums;
using Lorvevia.Core.CrossCuttingConcerns.Exceptions.Types;
using Lorvevia.Core.CrossCuttingConcerns.IoC;
using Lorvevia.Core.Entities.Config.Base;
using Lorvevia.Core.Entities.Config.Tenant;
using Lorvevia.Core.Entities.Concrete;
using Lorvevia.Core.Entities.Dtos.File;
using Lorvevia.Core.Entities.Dtos.Tenant;
using Lorvevia.Core.Utilities.DynamicConfig;
using System.Runtime.CompilerServices;

namespace Lorvevia.Core.Utilities.TaskScheduler.Hangfire;
/// <summary>
/// Declares no members, so creating an instance schedules no recurring jobs and carries no state or
/// configuration.
/// </summary>
public class BuildInRecurringJobs
{
}
