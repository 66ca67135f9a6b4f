/*
 * Runs as a Windows service that, once the license is confirmed as Enterprise edition, starts a
 * web server and a sync task runner, each only if its service setting is on. Start, pause,
 * continue and stop are passed on to these two objects. Both fields are created only in OnStart,
 * and the later handlers skip whichever one is still null.
 */
using System.ServiceProcess;
using System.Threading;
using OutlookSyncDb.Common;
using OutlookSyncDb.LiveSync;
using OutlookSyncDb.Licensing;
using System.ComponentModel;
using OutlookSyncDb.Log;

namespace OutlookSyncDb
{
    public class OutlookSyncDbService : ServiceBase
    {
        /// <summary>
        /// Stays null unless live sync was on during OnStart.
        /// </summary>
        private SyncTaskRunner syncTaskRunner;
        /// <summary>
        /// Stays null unless remote start was on during OnStart.
        /// </summary>
        private WebServer webserver;

        private IContainer components = null;

        public OutlookSyncDbService()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            // Common Einstellungen holen
            AppSettings.UseCommonSettings = true;

            LogWriter.Write("Outlook Sync Db - Dienst wird gestartet...", EventIdType.ServiceStarting,
                new NameValuePair("ThreadId", Thread.CurrentThread.ManagedThreadId),
                new NameValuePair("RemoteStartActivated", AppSettings.Default.ServiceSettings.RemoteStartActivated),
                new NameValuePair("LiveSyncActivated", AppSettings.Default.ServiceSettings.LiveSyncActivated));

            // Returning here leaves both fields null, so the service still counts as started but
            // does no work.
            if (!LicenseInfo.UniqueInstance.IsEnterpriseEdition)
            {
                LogWriter.Write("Die Lizenz ist nicht ausreichend! Das Starten des Dienstes wird abgebrochen!", EventIdType.ServiceStartingAborted);
                return;
            }

            if (AppSettings.Default.ServiceSettings.RemoteStartActivated)
            {
                webserver = new WebServer();
                webserver.Listen();
            }

            if (AppSettings.Default.ServiceSettings.LiveSyncActivated)
            {
                syncTaskRunner = new SyncTaskRunner();
                syncTaskRunner.Start();
            }
            LogWriter.Write("Outlook Sync Db - Dienst gestartet.", EventIdType.ServiceStarted,
                new NameValuePair("ThreadId", Thread.CurrentThread.ManagedThreadId));
        }

        protected override void OnStop()
        {
            LogWriter.Write("Outlook Sync Db - Dienst gestoppt.", EventIdType.ServiceStopped,
                new NameValuePair("ThreadId", Thread.CurrentThread.ManagedThreadId));

            if (webserver != null)
            {
                webserver.ShutDown();
            }
            if (syncTaskRunner != null)
            {
                syncTaskRunner.Stop();
            }
        }

        /// <summary>
        /// The web server is fully shut down here, while the runner is only paused. OnContinue
        /// calls Listen on the same web server instance to bring it back.
        /// </summary>
        protected override void OnPause()
        {
            if (webserver != null)
            {
                webserver.ShutDown();
            }

            if (syncTaskRunner != null)
            {
                syncTaskRunner.Pause();
            }

            base.OnPause();
        }

        /// <summary>
        /// Only objects created in OnStart are resumed, so turning a setting on while the service
        /// runs has no effect until a restart. If the license check fails, nothing is resumed, but
        /// the continue still completes.
        /// </summary>
        protected override void OnContinue()
        {
            if (!LicenseInfo.UniqueInstance.IsEnterpriseEdition)
            {
                LogWriter.Write("Die Lizenz ist nicht ausreichend! Das Starten des Dienstes wird abgebrochen!", EventIdType.ServiceStartingAborted);
            }
            else
            {
                if (webserver != null && AppSettings.Default.ServiceSettings.RemoteStartActivated)
                {
                    webserver.Listen();
                }

                if (syncTaskRunner != null && AppSettings.Default.ServiceSettings.LiveSyncActivated)
                {
                    syncTaskRunner.Start();
                }
            }

            base.OnContinue();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (syncTaskRunner != null))
                syncTaskRunner.Dispose();

            if (disposing && (components != null))
                components.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// CanPauseAndContinue lets the service control manager send pause and continue requests,
        /// which reach OnPause and OnContinue.
        /// </summary>
        private void InitializeComponent()
        {
            CanPauseAndContinue = true;

            // 
            // OutlookSyncDbService
            // 
            ServiceName = "OutlookSyncDbService";
        }
    }
}
