// Stand-in for the Infralution licensing client, which no registry serves. It holds only the
// members that the project calls. It checks no signature, so no licence it returns is ever
// valid, and its licence server always refuses.
using System;
using System.IO;
using System.Net;

namespace Infralution.Licensing.Forms
{
    public enum AuthenticatedLicenseStatus
    {
        Valid,
        Unauthenticated
    }

    public class AuthenticatedLicense
    {
        public AuthenticatedLicenseStatus Status { get; } = AuthenticatedLicenseStatus.Unauthenticated;

        public string ProductInfo { get; }
    }

    public class DeauthenticationsExceededException : Exception
    {
    }

    public class AuthenticatedLicenseProvider
    {
        private readonly string licenseFile;

        public AuthenticatedLicenseProvider( string parameters, string licenseFile )
        {
            this.licenseFile = licenseFile;
        }

        public AuthenticatedLicense GetLicense()
        {
            return File.Exists( licenseFile ) ? new AuthenticatedLicense() : null;
        }

        public void DeauthenticateLicense( AuthenticatedLicense license )
        {
            throw new WebException( "Der Lizenzserver ist nicht erreichbar." );
        }

        public void UninstallLicense()
        {
            File.Delete( licenseFile );
        }
    }
}
