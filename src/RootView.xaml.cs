using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using SetupBootstrapper.Properties;

namespace SetupBootstrapper
{
    /// <summary>
    /// The installer window.
    /// </summary>
    public partial class RootView : Window
    {
        private RootViewModel root;

        public RootView(RootViewModel root)
        {
            this.root = root;
            this.DataContext = root;
            InitializeComponent();
            this.Title = String.Format(root.GetStringTranslation("Title"), Settings.Default.app);

            // Selected once the window is up: SetCulture sets the window's language only after
            // SetupBoot.View is set.
            this.Loaded += (sender, e) => LanguageComboBox.SelectedIndex = root._indexMatch;
        }

        private void LanguageComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var culture = LanguageComboBox.SelectedItem as CultureInfo;
            root.SetCulture(culture != null ? culture.Name : root.InstallationViewModel.RegionalSettingsLanguage);
            this.Title = String.Format(root.GetStringTranslation("Title"), Settings.Default.app);
        }

        /// <summary>
        /// Hands the window's handle to Burn's apply, and brings the window to the front when a
        /// second copy of the installer broadcasts WM_SHOWME.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            var source = (HwndSource)PresentationSource.FromVisual(this);
            root.ViewWindowHandle = source.Handle;
            source.AddHook(WndProc);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == NativeMethods.WM_SHOWME)
            {
                if (this.WindowState == WindowState.Minimized)
                {
                    this.WindowState = WindowState.Normal;
                }
                this.Activate();
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// POSTs Burn's log of this run and the package logs that share its name, one request a
        /// file; nothing when debugLogsURL is empty.
        /// </summary>
        public void SendLogFiles(InstallationViewModel installation)
        {
            if (Settings.Default.debugLogsURL == "")
                return;

            string bundleLog = SetupBoot.Model.Engine.StringVariables["WixBundleLog"];
            foreach (string file in Directory.GetFiles(Path.GetDirectoryName(bundleLog), Path.GetFileNameWithoutExtension(bundleLog) + "*"))
            {
                string url = String.Format(Settings.Default.debugLogsURL, Settings.Default.app, Path.GetFileName(file), SetupBoot.SessionId);
                try
                {
                    HttpWebRequest request = SetupBoot.Model.CreateWebRequest(url);
                    request.Method = "POST";
                    request.ContentType = "text/plain";
                    // Burn still writes its log, so the file is opened with write sharing.
                    using (var log = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (var body = request.GetRequestStream())
                    {
                        log.CopyTo(body);
                    }

                    using (var resp = (HttpWebResponse)request.GetResponse())
                    {
                        SetupBoot.Model.Engine.Log(LogLevel.Verbose, "Sent log file " + file + " to " + url + " .Response : " + resp.StatusDescription);
                    }
                }
                catch (Exception e)
                {
                    SetupBoot.Model.Engine.Log(LogLevel.Verbose, "Failed sending log file " + file + " to " + url + " .Error: " + e.Message);
                }
            }
        }
    }
}
