/*
 * Action filter that returns 403 unless the caller's address matches an entry in the configured
 * whitelist. Otherwise the action runs normally.
 */
using System.Net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Lorvevia.Core.DependencyResolvers;

namespace Lorvevia.Core.Extensions
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class)]
    public class IpControlAttribute : ActionFilterAttribute, IScopedService
    {
        public override void OnActionExecuting(ActionExecutingContext context)
        {
            IPAddress? remoteIp = context.HttpContext.Connection.RemoteIpAddress;
            // A dual-mode listener reports an IPv4 client as ::ffff:a.b.c.d; it is compared in its IPv4 form.
            if (remoteIp is { IsIPv4MappedToIPv6: true })
                remoteIp = remoteIp.MapToIPv4();

            // Entries are parsed on every request, and a malformed entry makes IPAddress.Parse
            // throw. A null remote address matches no entry and is refused.
            if (!SpecialConfigurationExtensions.GetWhiteList().Exists(ip =>
                IPAddress.Parse(ip).Equals(remoteIp)))
            {
                // Setting Result here stops the action from running.
                context.Result = new StatusCodeResult(StatusCodes.Status403Forbidden);
                return;
            }

            base.OnActionExecuting(context);
        }
    }
}
