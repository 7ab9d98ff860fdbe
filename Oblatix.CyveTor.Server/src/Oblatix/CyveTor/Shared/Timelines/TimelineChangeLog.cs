namespace Oblatix.CyveTor.Shared.Timelines
{
    /// <summary>
    /// A timeline's change log by key, with the last change committed to it.
    /// </summary>
    public class TimelineChangeLog
    {
        public string ChangeLogKey { get; }

        public RandomSequence LastChangeId { get; }

        public RandomSequence LastGarbageCollectedChangeId { get; }

        public TimelineChangeLog(string changeLogKey, RandomSequence lastChangeId, RandomSequence lastGarbageCollectedChangeId)
        {
            ChangeLogKey = changeLogKey;
            LastChangeId = lastChangeId;
            LastGarbageCollectedChangeId = lastGarbageCollectedChangeId;
        }
    }
}
