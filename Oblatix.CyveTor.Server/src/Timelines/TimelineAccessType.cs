/*
 * Read, Write, WriteNoLock or EditContent access requested on a timeline.
 */
namespace Oblatix.CyveTor.Server.Timelines;

public enum TimelineAccessType
{
	Read,
	Write,
	WriteNoLock,
	EditContent
}
