namespace Oblatix.CyveTor.Server.Security;

/// <summary>
/// The resource class that Operation's display texts are named in; the texts themselves come
/// from the web site's translations.
/// </summary>
public static class Security
{
}
