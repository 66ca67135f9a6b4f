/*
 * Holds fixed values the installer reads: event log names, a machine-wide data folder, license
 * provider parameters and the license file path, all set once by a static constructor. LicenseData
 * is a license record that DataContractJsonSerializer turns to and from JSON. It decides whether a
 * version date falls within the license's software assurance period. It also offers a placeholder
 * instance for a license whose details could not be read.
 */
using System;
using System.Configuration.Install;
using System.Text;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Runtime.Serialization;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Infralution.Licensing.Forms;

namespace OutlookSyncDb.Shared
{
    public static class SharedConstants
    {
        private static readonly string eventLogName;
        private static readonly string eventLogSource;
        private static readonly string commonAppDataFolder;
        private static readonly string licenseParameters;
        private static readonly string licenseFileName;

        /// <summary>
        /// Runs once before first use, so these values never change afterwards. The folder is
        /// resolved against the machine's CommonApplicationData location and can differ from one
        /// system to another.
        /// </summary>
        static SharedConstants()
        {
            eventLogSource = "OutlookSyncDb";
            eventLogName = "OutlookSyncDb Log";
            commonAppDataFolder = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData )
                                              , @"Northwind Labs\Outlook Sync Db" );
            licenseFileName = "AppLicenseV2.lic";
            // XML handed to the license provider together with LicensePath; it carries the product
            // name, public key material, signatures and the authentication server address.
            licenseParameters = @"<AuthenticatedLicenseParameters>
	              <EncryptedLicenseParameters>
	                <ProductName>Outlook Sync Db</ProductName>
	                <RSAKeyValue>
	                  <Modulus>uJkC1RoILTr5fHX+5x7mn1eMMO+r5ZINtFtUkKZ8UFx5A1l9B8Xux8DAvF+9OCxbUAd4ldaYVd+rbX1kWDQ6cvKwjncSoyudoHZThD6AXvSXfb43Qi9wearcbYckugqJVoW+5dB4sY7tcf/ftnru/zF6MlhsEAsrALWaaYnuNc0=</Modulus>
	                  <Exponent>AQAB</Exponent>
	                </RSAKeyValue>
	                <DesignSignature>bdOajd4EWiJwuAW4QU5qAss5csw8HwvMh+u26lmgsWq5r/z6lCemIUAS0VIde1Se+0BgsM6hY6VjKttu830WS5jY1smd77niGzAyMVZDGSVQaxRKptQ+mWKvsLSm2k0zrIWZzpVkIGAVL+/MsK6DMPKZaUbtqV26Y073gbyQqNU=</DesignSignature>
	                <RuntimeSignature>VnIf+Ept/+96OYUtdJSET5JAGWBqI4hrKnTXGz9kC00EYr8qQutn95FfPdSsV1TmooM85870tZPYWYTKAXmOHFg/dKXJr34jg8Wdo9jIBd9zCH5lLe6Ub9pHaE8QYxG3W2kWO6qseZoRWIuoQCWhzoKq3Ncp2rzRolWtj6cDRN4=</RuntimeSignature>
	                <KeyStrength>7</KeyStrength>
	                <TextEncoding>Base32</TextEncoding>
	                <ShortSerialNo>False</ShortSerialNo>
	              </EncryptedLicenseParameters>
	              <BlockTerminalServices>False</BlockTerminalServices>
	              <DisableExpiredLicenses>True</DisableExpiredLicenses>
	              <AuthenticationServerURL>http://service.northwind.example/ils/AuthenticationService.asmx</AuthenticationServerURL>
	              <ServerRSAKeyValue>
	                <Modulus>uibeQsJ6sTW+JqRi/3796f8tGM04nLv7hBlMvulsecOM2A5xDaAA5LOWIH2mSXcI6ukNIgc+Uz1MolaXtOqDO937F9kmmHcNDg5ujokNqoKskzUgUJusKBu3Kh3g+RoXCLSFfMPg9rsXq78aADWxKkhwHEhiUCJ+2BfU0qakaJ0=</Modulus>
	                <Exponent>AQAB</Exponent>
	              </ServerRSAKeyValue>
	            </AuthenticatedLicenseParameters>";
        }

        public static string EventLogSource
        {
            get
            {
                return eventLogSource;
            }
        }

        public static string EventLogName
        {
            get
            {
                return eventLogName;
            }
        }

        public static string CommonAppDataFolder
        {
            get
            {
                return commonAppDataFolder;
            }
        }

        public static string LicenseParameters
        {
            get
            {
                return licenseParameters;
            }
        }

        /// <summary>
        /// Recomputed on each call from the product folder, a License subfolder and the file name,
        /// giving a path like CommonApplicationData\product folder\License\AppLicenseV2.lic.
        /// </summary>
        public static string LicensePath
        {
            get
            {
                return Path.Combine( commonAppDataFolder, "License", licenseFileName );
            }
        }
    }

    /// <summary>
    /// Only the six properties marked DataMember go into the JSON, under their property names; the
    /// edition constants are not serialized.
    /// </summary>
    [DataContract]
    public class LicenseData
    {
        /// <summary>
        /// These are the known edition names, but Edition is a free string and nothing here checks
        /// it against them.
        /// </summary>
        public const string StandardEdition = "Standard";
        public const string StandardPlusEdition = "Standard+";
        public const string EnterpriseEdition = "Enterprise";

        [DataMember]
        public string LicensedTo { get; set; }

        [DataMember]
        public string Note { get; set; }

        [DataMember]
        public short MailboxCount { get; set; }

        [DataMember]
        public string Edition { get; set; }

        [DataMember]
        public DateTime VersionBaseDate { get; set; }

        [DataMember]
        public int SoftwareAssuranceYears { get; set; }

        /// <summary>
        /// Adds the assurance years to the base date and accepts any validation date up to and
        /// including that point. For example, base date D with 2 years covers a version dated
        /// exactly D plus two years and rejects one a day later. With 0 years, only dates up to D
        /// itself pass.
        /// </summary>
        public bool IsValidForVersion( DateTime versionValidationDate )
        {
            return VersionBaseDate.AddYears( SoftwareAssuranceYears ) >= versionValidationDate;
        }

        /// <summary>
        /// Builds a fresh instance on each call, with base date MinValue and 0 assurance years, so
        /// IsValidForVersion is true only for DateTime.MinValue. LicensedTo and Edition stay null,
        /// and Note holds a German message saying the license details could not be read.
        /// </summary>
        public static LicenseData InvalidLicenseData
        {
            get
            {
                return new LicenseData { VersionBaseDate = DateTime.MinValue, Note = "Lizenzinfos konnten nicht gelesen werden!" };
            }
        }

        /// <summary>
        /// Serializes into a memory stream and decodes the bytes as UTF-8, which is the encoding
        /// DataContractJsonSerializer writes by default.
        /// </summary>
        public static string GetBaseJson( LicenseData licenseData )
        {
            using( var ms = new MemoryStream() )
            {
                new DataContractJsonSerializer( typeof( LicenseData ) ).WriteObject( ms, licenseData );   // Serialize
                // The bytes are copied out of the stream before it is closed.
                byte[] json = ms.ToArray();
                ms.Close();
                return Encoding.UTF8.GetString( json, 0, json.Length );                                 // Convert byte array to string
            }
        }

        /// <summary>
        /// Works as the inverse of GetBaseJson: it encodes the text as UTF-8 and deserializes it.
        /// Malformed JSON makes ReadObject throw, and a result that is not LicenseData becomes null
        /// through the as cast.
        /// </summary>
        private static LicenseData getFromBaseJson( string json )
        {
            LicenseData licData;

            using( var ms = new MemoryStream( Encoding.UTF8.GetBytes( json ) ) )     // Convert string to stream
            {
                licData = new DataContractJsonSerializer( typeof( LicenseData ) ).ReadObject( ms ) as LicenseData;  // Deserialize
                ms.Close();
            }

            return licData;
        }

        /// <summary>
        /// Parsing finishes before the first assignment, so a parse exception, or a null result
        /// failing on the first copy, leaves this instance unchanged. Otherwise every serialized
        /// member is overwritten.
        /// </summary>
        public void ReadFromBaseJson( string JsonText )
        {
            var licData = getFromBaseJson( JsonText );

            LicensedTo = licData.LicensedTo;
            Note = licData.Note;
            MailboxCount = licData.MailboxCount;
            Edition = licData.Edition;
            VersionBaseDate = licData.VersionBaseDate;
            SoftwareAssuranceYears = licData.SoftwareAssuranceYears;
        }
    }
}
