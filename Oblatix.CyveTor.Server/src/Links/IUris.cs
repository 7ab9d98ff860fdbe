/*
 * Builds URL strings for the home page, timelines and their activities, client state, tokens,
 * environments, screenshots and client settings.
 */
using System;
using Oblatix.CyveTor.Shared;

namespace Oblatix.CyveTor.Server.Links;

public interface IUris
{
	string Home();

	string Timelines();

	string Timeline(string timelineKey);

	string TimelineChanges(string timelineKey);

	string TimelineActivities(string timelineKey);

	string TimelineActivityUpdates(string timelineKey);

	/// <summary>
	/// Besides the timeline key, this link carries the time window from fromTime to toTime and a
	/// RandomSequence marker that limits results to updates after it.
	/// </summary>
	string TimelineUpdatedActivities(string timelineKey, DateTime fromTime, DateTime toTime, RandomSequence updatedAfterTimestamp);

	string TagCombinationList();

	string ClientState();

	string Token();

	string Environments();

	string Environment(string environmentId);

	string Screenshots();

	string ClientSettings();
}
