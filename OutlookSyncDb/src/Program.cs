using System.ServiceProcess;

namespace OutlookSyncDb
{
    static class Program
    {
        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        static void Main()
        {
            // Blocks until the service stops; the service control manager must start it.
            ServiceBase.Run(new OutlookSyncDbService());
        }
    }
}
