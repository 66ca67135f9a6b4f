/*
 * Checks that the service starts no component without an enterprise licence, that the licence
 * check refuses a missing or unverified licence, and that the shipped settings are read.
 * TestedService opens the protected start, pause, continue and stop handlers to the test. It reads
 * the private fields webserver and syncTaskRunner of the base class by reflection, to see which
 * components were made.
 */
using System;
using System.IO;
using System.Reflection;
using OutlookSyncDb.Common;
using OutlookSyncDb.Licensing;
using OutlookSyncDb.Shared;
using Xunit;

namespace OutlookSyncDb.Tests
{
    [Collection("Settings")]
    public class ServiceTests
    {
        private class TestedService : OutlookSyncDbService
        {
            public void Start()
            {
                OnStart(new string[0]);
            }

            public void PauseAndContinue()
            {
                OnPause();
                OnContinue();
            }

            public new void Stop()
            {
                OnStop();
            }

            public object Component(string name)
            {
                // If no field of that name exists, GetField gives null and the call throws.
                return typeof(OutlookSyncDbService).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this);
            }
        }

        [Fact]
        public void StartAndContinueWithoutLicenseAbortAndStopIsLogged()
        {
            DateTime since = DateTime.Now;
            var service = new TestedService();

            service.Start();
            // Both components stay unmade, although the shipped settings turn them on.
            Assert.Null(service.Component("webserver"));
            Assert.Null(service.Component("syncTaskRunner"));
            service.PauseAndContinue();
            service.Stop();

            var messages = TestEnvironment.LogMessagesSince(since);
            // The start entry carries the settings as "Name: Value" lines.
            Assert.Contains(messages, message => message.StartsWith("Outlook Sync Db - Dienst wird gestartet...") && message.Contains("RemoteStartActivated: True"));
            // Two abort entries are expected: one from the start and one from the continue.
            Assert.Equal(2, messages.FindAll(message => message == "Die Lizenz ist nicht ausreichend! Das Starten des Dienstes wird abgebrochen!").Count);
            Assert.Contains(messages, message => message.StartsWith("Outlook Sync Db - Dienst gestoppt."));
        }

        [Fact]
        public void LicenseInfoIsNotEnterpriseWithoutLicenseFileNorWithAnUnverifiedOne()
        {
            // Without a licence file GetLicense gives null, so the invalid data is used.
            Assert.False(LicenseInfo.UniqueInstance.IsEnterpriseEdition);

            Directory.CreateDirectory(Path.GetDirectoryName(SharedConstants.LicensePath));
            File.WriteAllText(SharedConstants.LicensePath, "Lizenz");
            try
            {
                // The stub's licence is never valid, so its product info is never read.
                Assert.False(LicenseInfo.UniqueInstance.IsEnterpriseEdition);
            }
            finally
            {
                // The file is deleted even on failure, so later tests see no licence.
                File.Delete(SharedConstants.LicensePath);
            }
        }

        [Fact]
        public void AppSettingsReadsTheShippedFile()
        {
            // These values come from the AppSettings.json that the fixture copied into the common
            // folder.
            Assert.StartsWith("Host=localhost;", AppSettings.Default.ConnectionString);
            Assert.Equal(8085, AppSettings.Default.ServiceSettings.RemoteStartPort);
            Assert.True(AppSettings.Default.ServiceSettings.LiveSyncActivated);
        }
    }
}
