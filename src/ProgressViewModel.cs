/*
 * Hooks Burn's cache and execute events in the constructor. Progress callbacks pass Burn's
 * proposed result through unless the root was canceled. Begin and complete events become
 * telemetry: a begin event stores the package's UTC start time under its id, and the matching
 * complete event reads it back for the elapsed milliseconds. Install or uninstall events are
 * chosen by the action last planned through SetupModel.Plan.
 */
using System;
using System.Collections.Generic;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace SetupBootstrapper
{
    /// <summary>
    /// Answers Burn's progress with a cancel once the user canceled, and reports each package's
    /// download and install to telemetry.
    /// </summary>
    public class ProgressViewModel : PropertyNotifyBase
    {
        private RootViewModel root;
        /// <summary>
        /// Keyed by package or container id; each read and write happens under a lock on this
        /// dictionary.
        /// </summary>
        private Dictionary<string, DateTime> packageStartTimes = new Dictionary<string, DateTime>();

        public ProgressViewModel(RootViewModel root)
        {
            this.root = root;

            var bootstrapper = SetupBoot.Model.Bootstrapper;
            // Burn's proposed result is kept unless the user canceled, and then Cancel is returned
            // on the next progress callback.
            bootstrapper.CacheAcquireProgress += (sender, e) => e.Result = this.ProgressResult(e.Result);
            bootstrapper.ExecuteProgress += (sender, e) => e.Result = this.ProgressResult(e.Result);
            bootstrapper.CacheAcquireBegin += (sender, e) => this.PackageStarted(InstallEvent.MsiDownloadStart, e.PackageOrContainerId);
            bootstrapper.CacheAcquireComplete += (sender, e) => this.PackageCompleted(InstallEvent.MsiDownloadFinished, InstallEvent.MsiDownloadError, e.PackageOrContainerId, e.Status);
            // Read at each event, so the install or uninstall choice follows whichever action was
            // planned last.
            bootstrapper.ExecutePackageBegin += (sender, e) => this.PackageStarted(this.Uninstalling ? InstallEvent.MsiUninstallStarted : InstallEvent.MsiInstallStarted, e.PackageId);
            bootstrapper.ExecutePackageComplete += (sender, e) => this.PackageCompleted(this.Uninstalling ? InstallEvent.MsiUninstallFinished : InstallEvent.MsiInstallFinished,
                this.Uninstalling ? InstallEvent.MsiUninstallError : InstallEvent.MsiInstallError, e.PackageId, e.Status);
        }

        private bool Uninstalling
        {
            get { return SetupBoot.Model.PlannedAction == LaunchAction.Uninstall; }
        }

        private Result ProgressResult(Result result)
        {
            return this.root.Canceled ? Result.Cancel : result;
        }

        private void PackageStarted(InstallEvent installEvent, string packageId)
        {
            lock (this.packageStartTimes)
            {
                // A package that begins again overwrites its earlier start time.
                this.packageStartTimes[packageId] = DateTime.UtcNow;
            }
            this.Send(installEvent, packageId, "", 0);
        }

        /// <summary>
        /// Reports the failure event, with the status code as description, when the status is a
        /// failure; the time is in ms since the package's start event.
        /// </summary>
        private void PackageCompleted(InstallEvent finished, InstallEvent error, string packageId, int status)
        {
            DateTime start;
            lock (this.packageStartTimes)
            {
                // The Dictionary indexer throws KeyNotFoundException when no begin event stored
                // this id.
                start = this.packageStartTimes[packageId];
            }

            // Truncated to whole milliseconds; a start 1.5 s earlier gives 1500.
            int time = (int)(DateTime.UtcNow - start).TotalMilliseconds;
            if (status < 0)
            {
                // A negative status goes out as its decimal text; a status of -5 gives the
                // description "-5".
                this.Send(error, packageId, status.ToString(), time);
            }
            else
            {
                this.Send(finished, packageId, "", time);
            }
        }

        private void Send(InstallEvent installEvent, string packageId, string description, int time)
        {
            // Upgrade is read at send time, so it reflects whatever related bundles detection had
            // found by then.
            TelemetryData.SendTelemetryData(installEvent, packageId, description, time, SetupBoot.Model.InstallLanguageTag, this.root.InstallationViewModel.Upgrade);
        }
    }
}
