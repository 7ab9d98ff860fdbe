/*
 * Names the three parts of server data that a backup can cover.
 */
using JetBrains.Annotations;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Settings;

[PublicAPI]
public enum BackupFeature
{
	CoreDatabase,
	ReportsDatabase,
	Screenshots
}
