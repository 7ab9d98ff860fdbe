namespace Oblatix.CyveTor.Shared.Timelines.Caching
{
    public interface ITimelineCache
    {
        Timeline[] Timelines { get; }
    }
}
