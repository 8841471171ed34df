/*
 * Names the install steps sent to telemetry; ProgressViewModel reports the Msi steps for each
 * package, and SetupBoot.Run reports ApplicationLaunched once at start.
 */
namespace SetupBootstrapper
{
    /// <summary>
    /// The install steps reported through TelemetryData.
    /// </summary>
    public enum InstallEvent
    {
        WrapperDownloadStart,
        WrapperDownloadError,
        WrapperDownloadFinished,
        MsiDownloadStart,
        MsiDownloadError,
        MsiDownloadFinished,
        MsiInstallStarted,
        MsiInstallError,
        MsiInstallFinished,
        MsiUninstallStarted,
        MsiUninstallError,
        MsiUninstallFinished,
        ApplicationLaunched
    }
}
