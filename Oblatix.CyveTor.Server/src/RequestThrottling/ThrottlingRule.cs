namespace Oblatix.CyveTor.Server.RequestThrottling;

/// <summary>
/// A throttling rule: the requests it applies to (null filters: every request), the rate that
/// trips it, and how long a caller stays blocked after the first, second and third time.
/// </summary>
public class ThrottlingRule
{
	public bool RuleEnabled { get; }

	public ThrottlingRuleFilter[] Filters { get; }

	public int? MaxRequestsPerSecondThreshold { get; }

	public int? BlockActiveSecondsAfterThresholdExceeded { get; }

	public int? BlockActiveSecondsAfterThresholdExceeded2 { get; }

	public int? BlockActiveSecondsAfterThresholdExceeded3 { get; }

	public ThrottlingRule(bool ruleEnabled, ThrottlingRuleFilter[] filters, int? maxRequestsPerSecondThreshold,
		int? blockActiveSecondsAfterThresholdExceeded, int? blockActiveSecondsAfterThresholdExceeded2, int? blockActiveSecondsAfterThresholdExceeded3)
	{
		RuleEnabled = ruleEnabled;
		Filters = filters;
		MaxRequestsPerSecondThreshold = maxRequestsPerSecondThreshold;
		BlockActiveSecondsAfterThresholdExceeded = blockActiveSecondsAfterThresholdExceeded;
		BlockActiveSecondsAfterThresholdExceeded2 = blockActiveSecondsAfterThresholdExceeded2;
		BlockActiveSecondsAfterThresholdExceeded3 = blockActiveSecondsAfterThresholdExceeded3;
	}
}
