/*
 * Holds a single settable location string and nothing else.
 */
namespace Oblatix.CyveTor.Server.UserDataMoving.Target
{
    public class ScreenshotLocationResponse
    {
        public string Location { get; set; }
    }
}
