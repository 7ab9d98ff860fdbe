/*
 * Request categories used for throttling: Api, Js, or any other request.
 */
namespace Oblatix.CyveTor.Server.RequestThrottling;

public enum HttpRequestType
{
	Api,
	Js,
	Other
}
