/*
 * Schedules the periodic report mailing as a startup service. StartAsync reads the interval and
 * starts the loop without awaiting it. StopAsync cancels the loop and waits for it to end. A run
 * that fails is logged, and the loop goes on to the next tick.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.StartupServices;

namespace Oblatix.CyveTor.Server.Mailing
{
    /// <summary>
    /// Runs Mailer.SendMailsAsync once a period ("emailReporting.interval", a minute by default)
    /// from start until stop, each run in its own scope.
    /// </summary>
    public class MailerStartupService : IStartupService
    {
        private readonly ILifetimeScope _lifetimeScope;
        private readonly GlobalAppSettings _globalAppSettings;
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();
        /// <summary>
        /// Starts as a completed task, so StopAsync can await it even if StartAsync never ran.
        /// </summary>
        private Task _loop = Task.CompletedTask;

        public MailerStartupService(ILifetimeScope lifetimeScope, GlobalAppSettings globalAppSettings)
        {
            _lifetimeScope = lifetimeScope;
            _globalAppSettings = globalAppSettings;
        }

        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            // The interval is read once, so a changed setting takes effect only at the next start.
            var period = _globalAppSettings.GetSnapshot().Get<TimeSpan?>("emailReporting.interval") ?? TimeSpan.FromMinutes(1);
            _loop = RunAsync(period, _stop.Token);
            return Task.FromResult(StartupServiceStartResult.Started);
        }

        public async Task StopAsync(CancellationToken cancellationToken)
        {
            // The same token reaches SendMailsAsync, so a send already in progress is cut short as
            // well.
            _stop.Cancel();
            await _loop.ConfigureAwait(false);
        }

        private async Task RunAsync(TimeSpan period, CancellationToken cancellationToken)
        {
            // The first run comes one period after start, not at once. Ticks that fall during a
            // long run are merged into one, not queued.
            using var timer = new PeriodicTimer(period);
            try
            {
                while (await timer.WaitForNextTickAsync(cancellationToken).ConfigureAwait(false))
                {
                    try
                    {
                        // Each run resolves Mailer in a new scope, and what that scope creates is
                        // disposed when the run ends.
                        await using var scope = _lifetimeScope.BeginLifetimeScope();
                        await scope.Resolve<Mailer>().SendMailsAsync(cancellationToken).ConfigureAwait(false);
                    }
                    catch (Exception e) when (!(e is OperationCanceledException))
                    {
                        // Only errors other than cancellation are logged here. Cancellation passes
                        // to the outer catch, which ends the loop quietly.
                        ApplicationLog.WriteError(e);
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
        }
    }
}
