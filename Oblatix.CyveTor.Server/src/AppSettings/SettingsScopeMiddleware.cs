/*
 * Sets the settings scopes around the rest of the pipeline for each request: only global scopes
 * for an anonymous caller, or global plus a User scope keyed by user id when the request store has
 * a user.
 */
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Host;
using Oblatix.CyveTor.Shared.AppSettings;
using Microsoft.AspNetCore.Http;

namespace Oblatix.CyveTor.Server.AppSettings
{
	public class SettingsScopeMiddleware
	{
		private readonly RequestDelegate _next;

		public SettingsScopeMiddleware(RequestDelegate next)
		{
			_next = next;
		}

		public async Task Invoke(HttpContext context, RequestStore requestStore, ServerSettingsScopesAccessor scopeAccessor)
		{
			scopeAccessor.Scopes = requestStore.User == null ?
				SettingsScope.GlobalScopes :
				new[] { SettingsScope.Global, new SettingsScope("User", requestStore.User.UserId.ToString()) };

			try
			{
				await _next(context);
			}
			finally
			{
				// Clearing in finally keeps the scopes from outliving the request, even when a
				// later step throws.
				scopeAccessor.Scopes = null;
			}
		}
	}
}
