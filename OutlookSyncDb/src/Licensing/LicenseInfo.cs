using Infralution.Licensing.Forms;
using OutlookSyncDb.Shared;

namespace OutlookSyncDb.Licensing
{
    /// <summary>
    /// The licence of this machine, read anew on every question, so that a licence installed or
    /// removed meanwhile counts.
    /// </summary>
    public class LicenseInfo
    {
        private LicenseInfo()
        {
        }

        public static LicenseInfo UniqueInstance { get; } = new LicenseInfo();

        /// <summary>
        /// Only a valid licence's product info is read; any other licence keeps the invalid data.
        /// </summary>
        public bool IsEnterpriseEdition
        {
            get
            {
                var license = new AuthenticatedLicenseProvider(SharedConstants.LicenseParameters, SharedConstants.LicensePath).GetLicense();
                var licenseData = LicenseData.InvalidLicenseData;
                if (license != null && license.Status == AuthenticatedLicenseStatus.Valid)
                {
                    licenseData.ReadFromBaseJson(license.ProductInfo);
                }
                return licenseData.Edition == LicenseData.EnterpriseEdition;
            }
        }
    }
}
