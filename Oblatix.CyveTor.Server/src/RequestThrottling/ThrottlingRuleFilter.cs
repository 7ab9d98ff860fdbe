namespace Oblatix.CyveTor.Server.RequestThrottling;

/// <summary>
/// Requests of one method whose path matches; "*" stands for one path segment.
/// </summary>
public class ThrottlingRuleFilter
{
	public string HttpMethod { get; }

	public string Path { get; }

	public ThrottlingRuleFilter(string httpMethod, string path)
	{
		HttpMethod = httpMethod;
		Path = path;
	}
}
