using System.Security;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Oblatix.CyveTor.Shared;

namespace Oblatix.CyveTor.Server.Handlers.Api
{
    /// <summary>
    /// NotFoundException is answered with 404 and SecurityException with 403, each with the message.
    /// </summary>
    public class ApiExceptionFilter : IExceptionFilter
    {
        public void OnException(ExceptionContext context)
        {
            var statusCode = context.Exception is NotFoundException ? 404 : context.Exception is SecurityException ? 403 : (int?)null;
            if (statusCode != null)
                context.Result = new ObjectResult(context.Exception.Message) { StatusCode = statusCode };
        }
    }
}
