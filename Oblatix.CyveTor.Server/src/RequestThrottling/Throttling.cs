namespace Oblatix.CyveTor.Server.RequestThrottling;

/// <summary>
/// Request throttling ("web.throttling"): the rules, checked in order, and how often throttled
/// requests are checked and logged (seconds).
/// </summary>
public class Throttling
{
	public bool RuleServerEnabled { get; }

	public int ThrottledRequestCheckingInterval { get; }

	public int ThrottledRequestLoggingInterval { get; }

	public ThrottlingRule[] Rules { get; }

	public int? PostponeRequestActiveSecondsWhenThrottled { get; }

	public Throttling(bool ruleServerEnabled, int throttledRequestCheckingInterval, int throttledRequestLoggingInterval,
		ThrottlingRule[] rules, int? postponeRequestActiveSecondsWhenThrottled)
	{
		RuleServerEnabled = ruleServerEnabled;
		ThrottledRequestCheckingInterval = throttledRequestCheckingInterval;
		ThrottledRequestLoggingInterval = throttledRequestLoggingInterval;
		Rules = rules;
		PostponeRequestActiveSecondsWhenThrottled = postponeRequestActiveSecondsWhenThrottled;
	}
}
