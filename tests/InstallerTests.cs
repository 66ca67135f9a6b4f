/*
 * Checks the installer's event log setup and the licence data that decides the edition. Install
 * must register the product's source in its own log, and uninstall must remove both the source and
 * the log. The licence JSON must give back every member, and a malformed read must leave them
 * unchanged. The version check must still accept the last day of software assurance and fail any
 * real date for the invalid data.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using InstallerHelpers;
using OutlookSyncDb.Shared;
using Xunit;

namespace OutlookSyncDb.Tests
{
    public class InstallerTests
    {
        [Fact]
        public void InstallRegistersTheSourceInItsLogAndUninstallRemovesBoth()
        {
            // A source that an earlier entry created in the Application log would stay there.
            if (EventLog.SourceExists(SharedConstants.EventLogSource, "."))
            {
                EventLog.DeleteEventSource(SharedConstants.EventLogSource, ".");
            }
            // The installer gets the same kind of context that InstallUtil builds, here with no
            // options.
            var installer = new OutlookSyncDbInstaller { Context = new InstallContext(null, new string[0]) };

            installer.Install(new Hashtable());
            // The source must map to the product's own log, not to the Application log.
            Assert.Equal(SharedConstants.EventLogName, EventLog.LogNameFromSourceName(SharedConstants.EventLogSource, "."));

            installer.Uninstall(new Hashtable());
            Assert.False(EventLog.SourceExists(SharedConstants.EventLogSource, "."));
            // Uninstall must remove the log itself, not only the source.
            Assert.False(EventLog.Exists(SharedConstants.EventLogName));
        }

        [Fact]
        public void LicenseDataJsonGivesBackEveryMemberAndMalformedJsonChangesNothing()
        {
            var baseDate = new DateTime(2024, 3, 1);
            var original = new LicenseData { LicensedTo = "Northwind", Note = "Notiz", MailboxCount = 5, Edition = LicenseData.EnterpriseEdition, VersionBaseDate = baseDate, SoftwareAssuranceYears = 2 };
            var copy = new LicenseData();

            copy.ReadFromBaseJson(LicenseData.GetBaseJson(original));
            // This read comes after the good one and throws. The final assert then shows that
            // every member still holds the copied value.
            Assert.ThrowsAny<Exception>(() => copy.ReadFromBaseJson("{\"Edition\":"));

            // The expected elements are typed: MailboxCount comes back as a short and Edition as
            // the string "Enterprise". An int 5 in the array would not be equal.
            Assert.Equal(new object[] { "Northwind", "Notiz", (short)5, "Enterprise", baseDate, 2 },
                new object[] { copy.LicensedTo, copy.Note, copy.MailboxCount, copy.Edition, copy.VersionBaseDate, copy.SoftwareAssuranceYears });
        }

        [Fact]
        public void VersionCheckIsInclusiveAndInvalidLicenseDataFailsRealVersions()
        {
            var licenseData = new LicenseData { VersionBaseDate = new DateTime(2024, 3, 1), SoftwareAssuranceYears = 2 };

            // The base date 2024-03-01 plus 2 years gives 2026-03-01, which still passes. One day
            // later fails, so the end date is inclusive.
            Assert.True(licenseData.IsValidForVersion(new DateTime(2026, 3, 1)));
            Assert.False(licenseData.IsValidForVersion(new DateTime(2026, 3, 2)));
            Assert.False(LicenseData.InvalidLicenseData.IsValidForVersion(new DateTime(2024, 3, 1)));
        }
    }
}
