namespace Oblatix.CyveTor.Shared.Intervals
{
    /// <summary>
    /// From Start up to End.
    /// </summary>
    public class Interval<T>
    {
        public Interval(T start, T end)
        {
            Start = start;
            End = end;
        }

        public T Start { get; }

        public T End { get; }
    }
}
