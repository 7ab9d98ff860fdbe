/*
 * Registers the scopes accessor as one shared instance that resolves both as itself, as
 * SettingsScopeMiddleware requests it, and as ISettingsScopesAccessor.
 */
using Autofac;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.AppSettings
{
	public class SettingsScopeModule : Module
	{
		protected override void Load(ContainerBuilder builder)
		{
			builder.RegisterType<ServerSettingsScopesAccessor>().AsSelf().As<ISettingsScopesAccessor>().SingleInstance();
		}
	}
}
