/*
 * How much database command logging to do, with each level's display text given by its Description
 * attribute.
 */
using System.ComponentModel;

namespace Oblatix.CyveTor.Server.Database.Logging;

public enum DatabaseCommandLoggingLevel
{
	[Description("None")]
	None,
	[Description("Commands")]
	Commands,
	[Description("Commands & Stack traces")]
	CommandsAndStackTraces
}
