namespace Oblatix.CyveTor.Server.Handlers.WebSite.Settings;

/// <summary>
/// The setup page's form: DataFolderOption "custom" uses DataFolder; the client user and, for
/// Windows sign-in, its password when UpdateClientPassword.
/// </summary>
public class SetupPostViewModel
{
	public string DataFolderOption { get; set; }

	public string DataFolder { get; set; }

	public string ServerUrl { get; set; }

	public string ClientUsername { get; set; }

	public string ClientPassword { get; set; }

	public bool UpdateClientPassword { get; set; }
}
