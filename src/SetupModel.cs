using System;
using System.Globalization;
using System.Net;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace SetupBootstrapper
{
    /// <summary>
    /// The installer's view of Burn: the engine, the bundle's variables and the planned action.
    /// </summary>
    public class SetupModel
    {
        public SetupModel(BootstrapperApplication bootstrapper)
        {
            this.Bootstrapper = bootstrapper;
        }

        public BootstrapperApplication Bootstrapper { get; private set; }

        public Engine Engine
        {
            get { return this.Bootstrapper.Engine; }
        }

        /// <summary>
        /// Persisted by the bundle, so a later run (e.g. the uninstall) comes back in the chosen
        /// language; "en" until one is stored.
        /// </summary>
        public string InstallLanguage
        {
            get { return this.GetStringVariable("InstallLanguage", "en"); }
            set { this.Engine.StringVariables["InstallLanguage"] = value; }
        }

        /// <summary>
        /// The IETF tag of the stored language, which RootViewModel.SetCulture stores as a decimal
        /// LCID.
        /// </summary>
        public string InstallLanguageTag
        {
            get { return CultureInfo.GetCultureInfo(int.Parse(this.InstallLanguage)).IetfLanguageTag; }
        }

        public string InstallDirectory
        {
            get { return this.GetStringVariable("InstallFolder", ""); }
        }

        /// <summary>
        /// "True" when the user agreed to send telemetry.
        /// </summary>
        public string SendTelemetry
        {
            get { return this.GetStringVariable("SendTelemetry", "False"); }
        }

        public bool IsWebInstaller
        {
            get { return this.GetStringVariable("IsWebInstaller", "False") == "True"; }
        }

        public Version Version
        {
            get { return this.Engine.VersionVariables["WixBundleVersion"]; }
        }

        public LaunchAction PlannedAction { get; private set; }

        public void Plan(LaunchAction action)
        {
            this.PlannedAction = action;
            this.Engine.Plan(action);
        }

        public HttpWebRequest CreateWebRequest(string url)
        {
            return (HttpWebRequest)WebRequest.Create(url);
        }

        private string GetStringVariable(string name, string fallback)
        {
            return this.Engine.StringVariables.Contains(name) ? this.Engine.StringVariables[name] : fallback;
        }
    }
}
