using System.Configuration;

namespace SetupBootstrapper.Properties
{
    /// <summary>
    /// The installer's application-scoped settings; their values live in the applicationSettings
    /// section of BootstrapperCore.config.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [ApplicationScopedSetting]
        public string languages
        {
            get { return (string)this["languages"]; }
        }

        [ApplicationScopedSetting]
        public string app
        {
            get { return (string)this["app"]; }
        }

        [ApplicationScopedSetting]
        public bool noStartingMainExeAfterUpgrade
        {
            get { return (bool)this["noStartingMainExeAfterUpgrade"]; }
        }

        [ApplicationScopedSetting]
        public string startMainExeOnCloseArguments
        {
            get { return (string)this["startMainExeOnCloseArguments"]; }
        }

        [ApplicationScopedSetting]
        public string mainExePathRegKey
        {
            get { return (string)this["mainExePathRegKey"]; }
        }

        [ApplicationScopedSetting]
        public string mainExePathRegValue
        {
            get { return (string)this["mainExePathRegValue"]; }
        }

        [ApplicationScopedSetting]
        public string mainExeName
        {
            get { return (string)this["mainExeName"]; }
        }

        [ApplicationScopedSetting]
        public string mainExeArguments
        {
            get { return (string)this["mainExeArguments"]; }
        }

        [ApplicationScopedSetting]
        public bool mainExeAdminMode
        {
            get { return (bool)this["mainExeAdminMode"]; }
        }

        /// <summary>
        /// A format string: {0} app, {1} install type, {2} measure, {3} version, {4} time in ms.
        /// Empty sends no telemetry.
        /// </summary>
        [ApplicationScopedSetting]
        public string telemetricsURL
        {
            get { return (string)this["telemetricsURL"]; }
        }

        /// <summary>
        /// A format string: {0} app, {1} log file name, {2} session id. Empty sends no log files.
        /// </summary>
        [ApplicationScopedSetting]
        public string debugLogsURL
        {
            get { return (string)this["debugLogsURL"]; }
        }
    }
}
