using System;
using System.Collections.Generic;
using System.Linq;
using Autofac.Builder;
using Autofac.Core;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Logging;

namespace Oblatix.CyveTor.Server.Hosting
{
    /// <summary>
    /// Lets the program's container hand out the single-valued services of ASP.NET that the
    /// program's single instances take (the web host environment, loggers, the view engine), which
    /// exist only in the scope Startup fills. Only these: the scope sees this source too, and a
    /// service that ASP.NET reads as a list would be counted twice.
    /// </summary>
    public class FrameworkServicesSource : IRegistrationSource
    {
        private static readonly Type[] ServiceTypes =
        {
            typeof(IWebHostEnvironment), typeof(ILoggerFactory), typeof(ILogger<>), typeof(IRazorViewEngine), typeof(ITempDataProvider)
        };

        public bool IsAdapterForIndividualComponents => false;

        public IEnumerable<IComponentRegistration> RegistrationsFor(Service service, Func<Service, IEnumerable<ServiceRegistration>> registrationAccessor)
        {
            if (!(service is IServiceWithType typed) || !IsServed(typed.ServiceType) || registrationAccessor(service).Any())
                return Enumerable.Empty<IComponentRegistration>();

            return new[]
            {
                RegistrationBuilder.ForDelegate(typed.ServiceType, (c, p) => Startup.HostServices.GetService(typed.ServiceType))
                    .As(service)
                    .ExternallyOwned()
                    .CreateRegistration()
            };
        }

        private static bool IsServed(Type type) =>
            ServiceTypes.Contains(type) || type.IsGenericType && ServiceTypes.Contains(type.GetGenericTypeDefinition());
    }
}
