/*
 * Sends install telemetry as HTTP POST requests on background threads. SendTelemetryData checks
 * that telemetry is enabled and a URL is configured, captures the event with the session start
 * time and id from SetupBoot, and starts a thread running SendTelemetryDataAsync, which maps the
 * event to query values, appends cached system information and posts the URL. Every started thread
 * is kept in the static threadList so WaitForTelemetryFinish can join them before exit, aborting
 * those left when the overall time runs out.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;
namespace SetupBootstrapper
{
    public class TelemetryData
    {
        private InstallEvent installEvent;
        private string packageId;
        private string eventDescription;
        private int time;
        private string selectedCulture;
        /// <summary>
        /// Taken when the event is queued and sent as ReqTime, apart from the session start.
        /// </summary>
        private DateTime creationTime;
        /// <summary>
        /// Copied from SetupBoot at construction so every event of one run carries the same session
        /// start and id.
        /// </summary>
        private DateTime sessionTime;
        private ulong sessionId;
        private bool upgrade;

        public TelemetryData(InstallEvent installEvent, string packageId, string eventDescription, int time, string selectedCulture, bool upgrade)
        {
            this.installEvent = installEvent;
            this.packageId = packageId;
            this.eventDescription = eventDescription;
            this.time = time;
            this.selectedCulture = selectedCulture;
            this.creationTime = DateTime.UtcNow;
            this.sessionTime = SetupBoot.StartDateTime;
            this.sessionId = SetupBoot.SessionId;
            this.upgrade = upgrade;
        }

        /// <summary>
        /// timeout bounds each Join and totalTimeout the whole wait, both in milliseconds. The
        /// total is checked only before each thread, so the wait can exceed it by up to one
        /// timeout: with 2000 and 5000 and four hanging threads, joins start at 0, 2 and 4 s and
        /// the fourth is aborted at 6 s. Elapsed time only grows, so once aborted is true it stays
        /// true for the remaining threads.
        /// </summary>
        public static void WaitForTelemetryFinish(int timeout, int totalTimeout)
        {
            bool aborted = false;

            SetupBoot.Model.Engine.Log(LogLevel.Verbose, "Started waiting for all telemetry data to be sent");

            TimeSpan totalTimeoutSpan = new TimeSpan(totalTimeout * TimeSpan.TicksPerMillisecond);
            var startTotalWaitTime = DateTime.UtcNow;

            foreach (Thread thread in threadList)
            {
                aborted = (DateTime.UtcNow - startTotalWaitTime) > totalTimeoutSpan;
                if (aborted == true)
                {
                    thread.Abort();
                }
                else
                {
                    thread.Join(timeout);
                }
            }

            SetupBoot.Model.Engine.Log(LogLevel.Verbose, "Waited " + (DateTime.UtcNow - startTotalWaitTime).TotalSeconds.ToString() + " seconds for telemetry data to be sent");

            if (aborted == true)
            {
                SetupBoot.Model.Engine.Log(LogLevel.Verbose, "Some telemetry data was not sent ");
            }
        }

        public static void SendTelemetryData(InstallEvent installEvent, string packageId, string eventDescription, int time, string selectedCulture, bool upgrade)
        {
            // Sending is opt-in through the model's SendTelemetry string, matched only as "True".
            if (SetupBoot.Model.SendTelemetry != "True")
                return;
            if (Properties.Settings.Default.telemetricsURL == "")//telemetricsURL not defined in App.config, no telemetry
                return;
            
            TelemetryData td = new TelemetryData(installEvent, packageId, eventDescription, time, selectedCulture, upgrade);

            // One thread per event; threadList only grows, so finished threads are joined again,
            // which returns at once.
            Thread thread = new Thread(td.SendTelemetryDataAsync);
            threadList.Add(thread);
            thread.Start();
        }

        public static List<Thread> threadList = new List<Thread>();
        static String systemInfo = "";
        static RNGCryptoServiceProvider rngCsp = new RNGCryptoServiceProvider();

        /// <summary>
        /// Fills eight bytes from the cryptographic generator and reads them as one unsigned 64-bit
        /// value, covering the full ulong range.
        /// </summary>
        public static ulong LongRandom()
        {
            byte[] bytes = new byte[8];
            rngCsp.GetBytes(bytes);
            return BitConverter.ToUInt64(bytes, 0);
        }

        /// <summary>
        /// Runs on its own thread; every failure is logged rather than thrown, since an exception
        /// escaping a thread would end the process.
        /// </summary>
        public void SendTelemetryDataAsync()
        {
            try
            {
                String installType = "";

                // Each event family maps to an installType; events not listed here are dropped
                // without a request.
                switch (installEvent)
                {
                    case InstallEvent.WrapperDownloadStart:
                    case InstallEvent.WrapperDownloadError:
                    case InstallEvent.WrapperDownloadFinished:
                            installType = "wrapper";
                            break;
                    case InstallEvent.MsiDownloadStart:
                    case InstallEvent.MsiDownloadError:
                    case InstallEvent.MsiDownloadFinished:
                            installType = packageId + " setup";
                            break;
                    case InstallEvent.MsiInstallStarted:
                    case InstallEvent.MsiInstallError:
                    case InstallEvent.MsiInstallFinished:
                            installType = packageId + " install";
                            break;
                    case InstallEvent.MsiUninstallStarted:
                    case InstallEvent.MsiUninstallError:
                    case InstallEvent.MsiUninstallFinished:
                            installType = packageId + " uninstall";
                            break;
                    case InstallEvent.ApplicationLaunched:
                            installType = "GUI";
                            break;
                    default:
                        return;
                }

                String version = SetupBoot.Model.Version.Major + "." + SetupBoot.Model.Version.Minor + "." + SetupBoot.Model.Version.Build;
                // Started events and ApplicationLaunched keep the "Start" measure.
                String measure = "Start";

                if (installEvent == InstallEvent.WrapperDownloadError || installEvent == InstallEvent.MsiDownloadError || installEvent == InstallEvent.MsiInstallError
                    || installEvent == InstallEvent.MsiUninstallError)
                {
                    // For error events the escaped description is appended to the version, e.g.
                    // "2.1.340 timeout", and the measure is "Error".
                    version += " " + Uri.EscapeDataString(eventDescription);
                    measure = "Error";
                }
                else if (installEvent == InstallEvent.WrapperDownloadFinished || installEvent == InstallEvent.MsiDownloadFinished ||
                    installEvent == InstallEvent.MsiInstallFinished || installEvent == InstallEvent.MsiUninstallFinished)
                {
                    measure = "Finish";
                }

                
                String sTime = time.ToString();

                // telemetricsURL is a format string taking app, installType, measure, version and
                // time as {0} to {4}; the extra parameters begin with '&', so they rely on that
                // URL already having a query part.
                String url = String.Format(Properties.Settings.Default.telemetricsURL, Properties.Settings.Default.app, installType, measure, version, sTime);
                url += AddSystemInfo();
                url += "&UILng=" + selectedCulture;
                url += "&It=" + (SetupBoot.Model.IsWebInstaller ? "w" : "f");
                // Times are FILETIME values: 100-nanosecond intervals since 1601 UTC.
                url += "&Time=" + sessionTime.ToFileTimeUtc().ToString();
                url += "&ReqTime=" + creationTime.ToFileTimeUtc().ToString();
                url += "&Upgrade=" + (upgrade ? "T" : "F");
                url += "&Id=" + sessionId.ToString();

                HttpWebRequest request = SetupBoot.Model.CreateWebRequest(url);
                // All data travels in the URL; the POST carries no body.
                request.Method = "post";

                try
                {
                    HttpWebResponse resp = (HttpWebResponse)request.GetResponse();
                    // HttpWebRequest throws a WebException for error statuses, so most failures
                    // reach the catch below instead of this branch.
                    if (resp.StatusCode != HttpStatusCode.OK)
                    {
                        SetupBoot.Model.Engine.Log(LogLevel.Verbose, "Failed sending telemetry data to " + url + " .Response : " + resp.StatusDescription);
                    }
                    else
                    {
                        SetupBoot.Model.Engine.Log(LogLevel.Verbose, "Sent telemetry data to " + url);
                    }
                    // Closing the response releases the connection for the next request.
                    resp.Close();
                }
                catch (Exception e)
                {
                    SetupBoot.Model.Engine.Log(LogLevel.Verbose, "Failed sending telemetry data to " + url + " .Error: "  + e.Message);
                }
            }
            catch (Exception e)
            {
                SetupBoot.Model.Engine.Log(LogLevel.Verbose, "Failed creating telemetry data" + e.Message);
            }
        }

        private static String AddSystemInfo()
        {
            // Built once and cached; if both parts fail it stays empty and is rebuilt on the next
            // call. Send threads can get here at once, so the parts are joined locally and stored
            // in one step.
            if (systemInfo == "")
            {
                String info = "";
                try
                {
                    String os = SystemInfo.GetSystemDescription('|');
                    // The OS parts are joined with '|' and escaped so they stay one query value.
                    info += "&OS=" + Uri.EscapeDataString(os);
                }
                catch
                { }

                try
                {
                    info += "&SysLng=" + System.Globalization.CultureInfo.InstalledUICulture.Name;
                }
                catch
                { }
                systemInfo = info;
            }
            return systemInfo;
        }
    }
}
