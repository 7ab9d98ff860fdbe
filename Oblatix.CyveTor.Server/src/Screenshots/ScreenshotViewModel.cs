  /*
   * Screenshot view data: the full-size and thumbnail URLs, the capture time, and optional
   * neighbouring capture times.
   */
  namespace Oblatix.CyveTor.Server.Screenshots
{
	public class ScreenshotViewModel
	{
		public string? TimelineKey { get; set; }
		public string? FullSize { get; set; }
		public string? Thumbnail { get; set; }
		public long ScreenshotAt { get; set; }
		public long? NextScreenshotAt { get; set; }
		public long? PreviousScreenshotAt { get; set; }
	}
}
