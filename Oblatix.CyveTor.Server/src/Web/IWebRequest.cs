/*
 * A read-only view of an incoming request, except for ApiVersion, which can be set.
 */
using System;
using System.Net.Mime;

namespace Oblatix.CyveTor.Server.Web;

public interface IWebRequest
{
	Uri Url { get; }

	string? ClientAddress { get; }

	ContentType[] AcceptTypes { get; }

	int ApiVersion { get; set; }

	string UserHostName { get; }

	string PathBase { get; }
}
