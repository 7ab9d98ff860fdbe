/*
 * Runs after the rest of the pipeline. For a 401 bearer challenge it writes a V3 home resource
 * whose only link points to the token endpoint, so clients can find where to get a token. It
 * serializes with the MVC Newtonsoft JSON formatter and picks the content type from the request
 * headers.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Links;
using Oblatix.CyveTor.Server.Resources.V3;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Formatters;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;
using Microsoft.Net.Http.Headers;

namespace Oblatix.CyveTor.Server.Authentication.OAuth
{
	public class RopcgResponseMiddleware
	{
		private readonly RequestDelegate _next;

		public RopcgResponseMiddleware(RequestDelegate next)
		{
			_next = next;
		}

		public async Task Invoke(HttpContext context, IUris uris, IOptions<MvcOptions> options, IHttpResponseStreamWriterFactory writerFactory)
		{
			await _next(context);

			// Only a header that is exactly "Bearer" matches, so a challenge that carries
			// parameters is left as it is.
			if (context.Response.Headers[HeaderNames.WWWAuthenticate] == "Bearer"
				&& context.Response.StatusCode == 401)
			{
				var result = new V3HomeResource()
				{
					Links = new[] { V3Link.Create("cyvetor/token", uris.Token()) }
				};

				// First needs a NewtonsoftJsonOutputFormatter among the MVC output formatters and
				// throws if there is none.
				var formatter = options.Value.OutputFormatters.OfType<NewtonsoftJsonOutputFormatter>().First();
				var formatterContext = new OutputFormatterWriteContext(
					context.Response.HttpContext,
					writerFactory.CreateWriter,
					typeof(V3HomeResource),
					result);

				// Accept is used first, then Content-Type. For example, "text/html,
				// application/json" yields "text/html" and "application/json", while an entry with
				// parameters such as "; q=0.9" matches nothing.
				var acceptableMediaTypes = (context.Request.Headers[HeaderNames.Accept].FirstOrDefault() ?? context.Request.Headers[HeaderNames.ContentType].FirstOrDefault() ?? "").
					Split(',').
					Select(a => a.Trim());

				// The formatter's first supported media type that the caller lists is taken.
				var acceptedMediaType = formatter.SupportedMediaTypes.
					FirstOrDefault(a => acceptableMediaTypes.Any(c => c.Equals(a, StringComparison.OrdinalIgnoreCase)));
				if (acceptedMediaType != null)
				{
					formatterContext.ContentType = new StringSegment(acceptedMediaType);
				}
				await formatter.WriteAsync(formatterContext);
			}
		}
	}
}
