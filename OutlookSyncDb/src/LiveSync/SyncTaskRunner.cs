using System;
using System.Threading;
using OutlookSyncDb.Common;
using OutlookSyncDb.Log;

namespace OutlookSyncDb.LiveSync
{
    /// <summary>
    /// Runs a pass of all sync tasks on Start and then every LiveSyncInterval seconds, until it is
    /// paused or stopped. Passes never overlap, and a failing pass is logged and does not end the
    /// runner.
    /// </summary>
    public class SyncTaskRunner : IDisposable
    {
        private readonly object passLock = new object();
        private readonly Timer timer;

        public SyncTaskRunner()
        {
            timer = new Timer(runPass);
        }

        public void Start()
        {
            timer.Change(0, AppSettings.Default.ServiceSettings.LiveSyncInterval * 1000);
        }

        public void Pause()
        {
            timer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        public void Stop()
        {
            Pause();
            // Taking the lock waits for a pass under way.
            lock (passLock)
            {
            }
        }

        public void Dispose()
        {
            timer.Dispose();
        }

        private void runPass(object state)
        {
            lock (passLock)
            {
                try
                {
                    SyncTask.RunAll();
                }
                catch (Exception ex)
                {
                    LogWriter.Write("Fehler bei der Synchronisierung: " + ex.Message, EventIdType.LiveSyncFailed);
                }
            }
        }
    }
}
