using System;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;
using Oblatix.CyveTor.Server.Web;

namespace Oblatix.CyveTor.Server.Handlers.Api
{
    /// <summary>
    /// The API version an action serves; a request of another version (as
    /// ContentFormatSelectorMiddleware set it) gets 415.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ApiVersionAttribute : ActionFilterAttribute
    {
        public int Version { get; }

        public ApiVersionAttribute(int version)
        {
            Version = version;
        }

        public override void OnActionExecuting(ActionExecutingContext context)
        {
            if (context.HttpContext.RequestServices.GetRequiredService<IWebRequest>().ApiVersion != Version)
                context.Result = new StatusCodeResult(415);
        }
    }
}
