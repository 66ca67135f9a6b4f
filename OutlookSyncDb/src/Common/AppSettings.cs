using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using OutlookSyncDb.LiveSync;
using OutlookSyncDb.Shared;

namespace OutlookSyncDb.Common
{
    /// <summary>
    /// The settings of AppSettings.json, read once on the first use of Default; without the file
    /// every setting keeps its default, so both service components are off.
    /// </summary>
    [DataContract]
    public class AppSettings
    {
        private static AppSettings defaultSettings;

        /// <summary>
        /// Takes the machine-wide settings folder instead of the user's; set before Default is read.
        /// </summary>
        public static bool UseCommonSettings { get; set; }

        public static AppSettings Default
        {
            get
            {
                if (defaultSettings == null)
                {
                    defaultSettings = read();
                }
                return defaultSettings;
            }
        }

        [DataMember]
        public string ConnectionString { get; set; }

        [DataMember]
        public ServiceSettings ServiceSettings { get; set; } = new ServiceSettings();

        [DataMember]
        public List<SyncTask> SyncTasks { get; set; } = new List<SyncTask>();

        private static AppSettings read()
        {
            string folder = UseCommonSettings
                ? SharedConstants.CommonAppDataFolder
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Northwind Labs\Outlook Sync Db");
            string path = Path.Combine(folder, "AppSettings.json");
            if (!File.Exists(path))
            {
                return new AppSettings();
            }

            using (var stream = File.OpenRead(path))
            {
                return (AppSettings)new DataContractJsonSerializer(typeof(AppSettings)).ReadObject(stream);
            }
        }
    }

    [DataContract]
    public class ServiceSettings
    {
        [DataMember]
        public bool RemoteStartActivated { get; set; }

        [DataMember]
        public int RemoteStartPort { get; set; }

        [DataMember]
        public bool LiveSyncActivated { get; set; }

        /// <summary>
        /// Seconds between two passes of the live sync.
        /// </summary>
        [DataMember]
        public int LiveSyncInterval { get; set; }
    }
}
