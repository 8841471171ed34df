using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Threading;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using SetupBootstrapper.Properties;

[assembly: BootstrapperApplication(typeof(SetupBootstrapper.SetupBoot))]

namespace SetupBootstrapper
{
    /// <summary>
    /// The class Burn creates and runs: shows the installer window and holds the state shared by
    /// the whole run.
    /// </summary>
    public class SetupBoot : BootstrapperApplication
    {
        public static SetupModel Model { get; private set; }
        public static RootView View { get; private set; }
        public static SingleClient SingleClient { get; private set; }
        public static DateTime StartDateTime { get; private set; }
        public static ulong SessionId { get; private set; }

        /// <summary>
        /// A second copy of the installer only brings the first one's window to the front and quits.
        /// </summary>
        protected override void Run()
        {
            StartDateTime = DateTime.UtcNow;
            SessionId = TelemetryData.LongRandom();
            Model = new SetupModel(this);
            SingleClient = new SingleClient(String.Format("{0}Installation", Settings.Default.app));

            if (SingleClient.existingClient)
            {
                NativeMethods.PostMessage((IntPtr)NativeMethods.HWND_BROADCAST, NativeMethods.WM_SHOWME, IntPtr.Zero, IntPtr.Zero);
                this.Engine.Quit(0);
                return;
            }

            var viewModel = new RootViewModel();
            View = new RootView(viewModel);
            TelemetryData.SendTelemetryData(InstallEvent.ApplicationLaunched, "", "", 0, Model.InstallLanguageTag, viewModel.InstallationViewModel.Upgrade);

            this.Engine.Detect();

            View.Closed += (sender, e) => View.Dispatcher.InvokeShutdown();
            View.Show();
            Dispatcher.Run();

            TelemetryData.WaitForTelemetryFinish(2000, 10000);
            this.Engine.Quit(viewModel.State == InstallationState.Failed ? 1603 : 0);
        }

        /// <summary>
        /// The exe's folder is read from the registry value regValue of regKey.
        /// </summary>
        public static void LaunchUrlAndAppAndExit(string url, string regKey, string regValue, string exeName, string arguments, bool adminMode)
        {
            string folder = RegistryAccess.GetRegKey64(regKey, regValue);
            LaunchUrlAndAppAndExit(url, folder == null ? null : Path.Combine(folder, exeName), arguments, adminMode);
        }

        /// <summary>
        /// Opens the url when there is one, starts the exe (elevated in admin mode) and closes the
        /// window; a failure is logged, and the window closes all the same.
        /// </summary>
        public static void LaunchUrlAndAppAndExit(string url, string exePath, string arguments, bool adminMode)
        {
            try
            {
                if (!String.IsNullOrEmpty(url))
                {
                    Process.Start(url);
                }

                var startInfo = new ProcessStartInfo(exePath, arguments);
                if (adminMode)
                {
                    startInfo.Verb = "runas";
                }
                Process.Start(startInfo);
            }
            catch (Exception e)
            {
                Model.Engine.Log(LogLevel.Error, String.Format("Failed starting '{0}' {1}: {2}", exePath, arguments, e.Message));
            }

            View.Close();
        }
    }
}
