/*
 * Registers the translation cache and the language lister as single instances, so every resolver
 * shares one cached translation.
 */
using Autofac;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Settings.General.CachedTranslation
{
    public class TranslationCacheModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<TranslationCache>().SingleInstance();
            builder.RegisterType<LanguagesEnumerator>().SingleInstance();
        }
    }
}
