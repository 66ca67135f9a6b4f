using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using OutlookSyncDb.Common;
using OutlookSyncDb.Shared;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OutlookSyncDb.Tests
{
    /// <summary>
    /// Puts the shipped settings where the service reads them, before any test reads them.
    /// </summary>
    [CollectionDefinition("Settings")]
    public class TestEnvironment : ICollectionFixture<TestEnvironment>
    {
        public TestEnvironment()
        {
            Directory.CreateDirectory(SharedConstants.CommonAppDataFolder);
            File.Copy("AppSettings.json", Path.Combine(SharedConstants.CommonAppDataFolder, "AppSettings.json"), true);
            AppSettings.UseCommonSettings = true;
        }

        /// <summary>
        /// The messages of the product's log entries written since the given time, in every log.
        /// </summary>
        public static List<string> LogMessagesSince(DateTime since)
        {
            return EventLog.GetEventLogs().SelectMany(log => log.Entries.Cast<EventLogEntry>())
                .Where(entry => entry.Source == SharedConstants.EventLogSource && entry.TimeGenerated >= since.AddSeconds(-1))
                .Select(entry => entry.Message).ToList();
        }

        public static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(condition());
        }
    }
}
