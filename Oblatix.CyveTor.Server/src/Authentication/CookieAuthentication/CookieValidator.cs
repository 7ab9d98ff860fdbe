/*
 * Provides cookie authentication callbacks that check each principal against the user cache and
 * shape the login and access-denied responses. A cookie is rejected and signed out when it lacks a
 * name-identifier or hash claim, when its user key is unknown, when the hashed claim differs from
 * the user's CookieSecret, or when the user has a LockSecret set.
 */
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Handlers.Api;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Users.Caching;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;

namespace Oblatix.CyveTor.Server.Authentication.CookieAuthentication
{
	public class CookieValidator
	{
		private readonly UserCache _userCache;

		public CookieValidator(UserCache userCache)
		{
			_userCache = userCache;
		}

		public async Task ValidateAsync(CookieValidatePrincipalContext context)
		{
			var principal = context.Principal;

			var idClaim = principal.FindFirst(a => a.Type == ClaimTypes.NameIdentifier);
			if (idClaim == null)
			{
				await SignOutAsync(context);
				return;
			}

			var hashClaim = principal.FindFirst(a => a.Type == ClaimTypes.Hash);
			if (hashClaim == null)
			{
				await SignOutAsync(context);
				return;
			}

			var secret = hashClaim.Value.ToSha256();
			var user = _userCache.GetByUserKey(idClaim.Value);
			if (user == null || (user.CookieSecret != secret) || (user.LockSecret != null))
			{
				await SignOutAsync(context);
			}
		}

		private async Task SignOutAsync(CookieValidatePrincipalContext context)
		{
			// Rejecting drops the principal for this request, and signing out of the cookie scheme
			// also clears the cookie so it is not presented again.
			context.RejectPrincipal();
			await context.HttpContext.SignOutAsync(ServerAuthenticationSchemes.Cookies);
		}

		public async Task RedirectToLoginAsync(RedirectContext<CookieAuthenticationOptions> context)
		{
			if (ApiHelper.IsJavascriptRequest(context.Request))
			{
				// prevent window to redirect to the login page
				context.Response.StatusCode = 401;

				// provide a response containing a new location to for example use later from Javascript
				var redirectUri = new System.Uri(context.RedirectUri);
				context.Response.Headers.Add("Location", context.RedirectUri.Replace(redirectUri.Query, ""));
			}
			else if (ApiHelper.IsApiRequest(context.Request))
			{
				// API CALL
				context.Response.StatusCode = 401;
			}
			else
			{
				context.Response.Redirect(context.RedirectUri);
			}

			await Task.FromResult(0);
		}

		public async Task RedirectToAccessDeniedAsync(RedirectContext<CookieAuthenticationOptions> context)
		{
			// Answers with 403 directly instead of redirecting.
			context.Response.StatusCode = 403;
			await Task.FromResult(0);
		}
	}
}
