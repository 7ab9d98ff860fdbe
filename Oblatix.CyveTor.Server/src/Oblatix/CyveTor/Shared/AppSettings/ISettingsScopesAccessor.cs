namespace Oblatix.CyveTor.Shared.AppSettings
{
    /// <summary>
    /// The settings scopes of the current call; null outside a request.
    /// </summary>
    public interface ISettingsScopesAccessor
    {
        SettingsScope[] Scopes { get; set; }
    }
}
