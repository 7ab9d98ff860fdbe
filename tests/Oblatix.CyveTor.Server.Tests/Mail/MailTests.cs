using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Oblatix.CyveTor.Server.Mailing;
using Oblatix.CyveTor.Server.Users;
using Oblatix.CyveTor.Shared.AppSettings;
using Xunit;

namespace Oblatix.CyveTor.Server.Tests.Mail
{
    [Collection(ServerCollection.Name)]
    public class MailTests
    {
        [Fact]
        public void MailPeriodIsTheLastWholePeriodOrWithForceTheCurrentOne()
        {
            var week = new MailPeriod(MailReportType.Weekly, new DateTime(2024, 3, 13), DayOfWeek.Monday, false);
            Assert.Equal(Tuple.Create(new DateTime(2024, 3, 4), new DateTime(2024, 3, 10)), week.Current);
            Assert.Equal(Tuple.Create(new DateTime(2024, 2, 26), new DateTime(2024, 3, 3)), week.Previous);
            var month = new MailPeriod(MailReportType.Monthly, new DateTime(2024, 3, 13), DayOfWeek.Monday, true);
            Assert.Equal(Tuple.Create(new DateTime(2024, 3, 1), new DateTime(2024, 3, 31)), month.Current);
            Assert.Equal(Tuple.Create(new DateTime(2024, 2, 1), new DateTime(2024, 2, 29)), month.Previous);
        }

        [Fact]
        public async Task TestActivationAndResetMailsArriveAndAFailedSendIsTheUsersMailError()
        {
            var port = GetFreePort();
            using var smtp = Process.Start(new ProcessStartInfo("/usr/bin/python3", $"-u -m aiosmtpd -n -l 127.0.0.1:{port}") { RedirectStandardOutput = true });
            try
            {
                var output = smtp.StandardOutput.ReadToEndAsync();
                await Task.Delay(1500);
                var userService = DispatchProxy.Create<IUserService, UserServiceStandIn>();
                await SetMailServerAsync(port);
                using (var scope = Startup.Container.BeginLifetimeScope(b => { b.RegisterInstance(userService); b.RegisterType<Shared.Teams.TeamDatabase>(); b.RegisterType<Handlers.WebSite.Analytics.ActiveDaysReport>(); }))
                {
                    var mailer = scope.Resolve<Mailer>();
                    await mailer.SendTestMailAsync("a@example.com", CancellationToken.None);
                    await mailer.SendActivationMailAsync(7, "b@example.com", "lock1", CancellationToken.None);
                    await mailer.SendPasswordResetMailForForgottenPasswordAsync("c@example.com", "reset1", CancellationToken.None);
                    await mailer.SendPasswordResetMailForLockedUserAsync(7, "d@example.com", "lock2", CancellationToken.None);

                    await SetMailServerAsync(GetFreePort());
                    await mailer.SendActivationMailAsync(8, "e@example.com", "lock3", CancellationToken.None);
                }

                Assert.Equal("CyveTor Server - Complete user registration", ((UserServiceStandIn) (object) userService).MailErrors[8]);
                Assert.Null(((UserServiceStandIn) (object) userService).MailErrors[7]);
                smtp.Kill();
                var received = await output;
                foreach (var to in new[] { "a", "b", "c", "d" })
                    Assert.Contains($"To: {to}@example.com", received);
            }
            finally
            {
                if (!smtp.HasExited)
                    smtp.Kill();
            }
        }

        private static async Task SetMailServerAsync(int port)
        {
            var settings = Startup.Container.Resolve<GlobalAppSettings>();
            using var updater = await settings.GetUpdaterForGlobalScopeAsync(CancellationToken.None);
            updater.Set("email.hostName", "127.0.0.1");
            updater.Set("email.port", port);
            updater.Set("email.fromAddress", "server@example.com");
            await updater.CommitAsync(CancellationToken.None);
        }

        private static int GetFreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint) listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Stands in for the user service (not in the build yet): records SetMailErrorAsync.
        /// </summary>
        public class UserServiceStandIn : DispatchProxy
        {
            public System.Collections.Generic.Dictionary<int, string> MailErrors { get; } = new System.Collections.Generic.Dictionary<int, string>();

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                if (targetMethod.Name != nameof(IUserService.SetMailErrorAsync))
                    throw new NotSupportedException(targetMethod.Name);
                MailErrors[(int) args[0]] = (string) args[1];
                return Task.CompletedTask;
            }
        }
    }
}
