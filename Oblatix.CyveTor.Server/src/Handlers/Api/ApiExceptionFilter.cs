using System.Security;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Tags;

namespace Oblatix.CyveTor.Server.Handlers.Api
{
    /// <summary>
    /// NotFoundException is answered with 404, SecurityException with 403 and an invalid tag name
    /// with 400, each with the message.
    /// </summary>
    public class ApiExceptionFilter : IExceptionFilter
    {
        public void OnException(ExceptionContext context)
        {
            var statusCode = context.Exception is NotFoundException ? 404 : context.Exception is SecurityException ? 403 : context.Exception is InvalidTagNameException ? 400 : (int?)null;
            if (statusCode != null)
                context.Result = new ObjectResult(context.Exception.Message) { StatusCode = statusCode };
        }
    }
}
