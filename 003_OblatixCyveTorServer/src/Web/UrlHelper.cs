using System;
using Microsoft.AspNetCore.Http;

namespace Oblatix.CyveTor.Server.Web;

/// <summary>
/// Makes the server's relative URLs absolute for the current request (scheme, host, path base).
/// </summary>
public class UrlHelper
{
	private readonly IHttpContextAccessor _httpContextAccessor;

	public UrlHelper(IHttpContextAccessor httpContextAccessor)
	{
		_httpContextAccessor = httpContextAccessor;
	}

	public string GetAbsoluteUrl(string url)
	{
		if (Uri.IsWellFormedUriString(url, UriKind.Absolute))
			return url;
		var request = _httpContextAccessor.HttpContext.Request;
		return $"{request.Scheme}://{request.Host}{request.PathBase}/{url.TrimStart('/')}";
	}
}
