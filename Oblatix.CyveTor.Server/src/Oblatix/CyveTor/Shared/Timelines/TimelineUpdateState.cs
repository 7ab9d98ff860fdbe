namespace Oblatix.CyveTor.Shared.Timelines
{
    public static class TimelineUpdateState
    {
        /// <summary>
        /// "Updating" while changes are being applied to the timeline, else "Ready".
        /// </summary>
        public static string Get(bool isUpdating) => isUpdating ? "Updating" : "Ready";
    }
}
