namespace Oblatix.CyveTor.Shared.Timelines
{
    /// <summary>
    /// How clients update a timeline: by posting changes, or by activities (timelines the
    /// migration part writes).
    /// </summary>
    public enum TimelineUpdateProtocol
    {
        Changes,
        Activities
    }
}
