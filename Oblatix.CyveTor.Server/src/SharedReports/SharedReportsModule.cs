/*
 * Registers SharedReportsDatabase and SharedReportSavedObserver, the latter as the IObserver the
 * database takes, as single instances in Autofac.
 */
using System;
using Autofac;

namespace Oblatix.CyveTor.Server.SharedReports;

public class SharedReportsModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<SharedReportsDatabase>().SingleInstance();
        builder.RegisterType<SharedReportSavedObserver>().As<IObserver<SharedReportSaved>>().SingleInstance();
    }
}
