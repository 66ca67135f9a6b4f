/*
 * Serves as a custom setup action that creates the product's event log source and log on install
 * and, on uninstall, offers to deactivate the license before deleting that source and log. On
 * uninstall, the setup passes a process id in the context parameter PID. The main window of that
 * process is wrapped so it can act as the owner of the German-language message boxes. The license
 * dialogs run only when that window is found. Errors raised after the base Install or Uninstall
 * call are caught, so event log or license problems do not abort the setup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.Net;
using System.Windows.Forms;
using Infralution.Licensing.Forms;
using OutlookSyncDb.Shared;

namespace InstallerHelpers
{
    /// <summary>
    /// RunInstaller(true) lets installer tooling find this class and call Install or Uninstall,
    /// with Context.Parameters filled from the setup's parameters.
    /// </summary>
    [RunInstaller(true)]
    public class OutlookSyncDbInstaller : Installer
    {
        /// <summary>
        /// Adapts a raw window handle to IWin32Window so it can be passed as the owner argument of
        /// MessageBox.Show.
        /// </summary>
        public class WindowWrapper : IWin32Window
        {
            private IntPtr _hwnd;

            public WindowWrapper( IntPtr handle )
            {
                _hwnd = handle;
            }

            public IntPtr Handle
            {
                get
                {
                    return _hwnd;
                }
            }

        }

        private System.ComponentModel.IContainer components;

        public OutlookSyncDbInstaller()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Looks up the process named by the PID context parameter and wraps its main window
        /// handle. A non-numeric value or a process that cannot be found makes this return null. A
        /// process without a main window still yields a wrapper, holding a zero handle.
        /// </summary>
        private WindowWrapper getWindowWrapper()
        {
            try
            {
                // Get the process in question
                Process proc = Process.GetProcessById( Convert.ToInt32( Context.Parameters["PID"] ) );

                return new WindowWrapper( proc.MainWindowHandle );
            }
            catch( Exception )
            {
                return null;
            }
        }

        /// <summary>
        /// The question is asked only when a license is present, and answering No leaves both the
        /// local license and its server activation untouched. Failures while creating the provider,
        /// reading the license or uninstalling it are reported by the outer catch.
        /// </summary>
        private void removeLicense( WindowWrapper windowWrapper )
        {
            try
            {
                var licenseProvider = new AuthenticatedLicenseProvider( SharedConstants.LicenseParameters, SharedConstants.LicensePath );
                var license = licenseProvider.GetLicense();

                if( license != null &&
                    MessageBox.Show( windowWrapper, "Möchten Sie die Lizenz für die Software entfernen und deaktivieren?\r\nDadurch lässt sich die Lizenz auf einem anderen Rechner verwenden.",
                                     "Frage?", MessageBoxButtons.YesNo, MessageBoxIcon.Question ) == DialogResult.Yes )
                {
                    // Stays false only while the user answers Yes to a retry prompt; success and
                    // every other outcome set it and end the loop.
                    bool deauthOK = false;
                    while( !deauthOK )
                    {
                        try
                        {
                            licenseProvider.DeauthenticateLicense( license );
                            deauthOK = true;
                        }
                        catch( DeauthenticationsExceededException )
                        {
                            // Reaching the deactivation limit ends the loop without offering a
                            // retry.
                            MessageBox.Show( windowWrapper, "Fehler bei der Deaktivierung der Lizenz, die maximale Anzahl der Deaktivierungen wurde überschritten!",
                                             "Fehler!", MessageBoxButtons.OK, MessageBoxIcon.Error );
                            deauthOK = true;
                        }
                        catch( WebException )
                        {
                            // A server connection failure lets the user retry or give up, and
                            // giving up still falls through to the local uninstall below.
                            if( MessageBox.Show( windowWrapper, "Fehler bei der Deaktivierung der Lizenz, es konnte keine Verbindung zum Lizenzserver hergestellt werden!\r\n" +
                                                            "Möchten Sie es nochmals versuchen?", "Fehler!", MessageBoxButtons.YesNo, MessageBoxIcon.Error ) == DialogResult.No )
                                deauthOK = true;
                        }
                        catch( Exception ex )
                        {
                            if( MessageBox.Show( windowWrapper, "Fehler bei der Deaktivierung der Lizenz!\r\nMöchten Sie es nochmals versuchen?\r\n\r\nFehlerdetails: " + ex.Message,
                                                "Fehler!", MessageBoxButtons.YesNo, MessageBoxIcon.Error ) == DialogResult.No )
                                deauthOK = true;
                        }
                    }
                    // Runs after every loop exit, including one where deactivation failed and the
                    // user gave up, so the local license is removed either way.
                    licenseProvider.UninstallLicense();
                }
            }
            catch( Exception ex )
            {
                MessageBox.Show( windowWrapper, "Fehler bei dem Entfernen der Lizenz!\r\n" + ex.Message + "!", "Fehler!", MessageBoxButtons.OK, MessageBoxIcon.Error );
            }
        }

        /// <summary>
        /// Runs the base uninstall first, then license removal, then deletes the event source
        /// before the log that holds it. An exception in any step skips the steps after it. That
        /// exception is shown only when an owner window was found and is dropped otherwise.
        /// </summary>
        public override void Uninstall( System.Collections.IDictionary savedState )
        {
            WindowWrapper windowWrapper;

            base.Uninstall( savedState );

            windowWrapper = getWindowWrapper();
            try
            {
                if( windowWrapper != null )
                {
                    removeLicense( windowWrapper );
                }

                // "." addresses the local machine.
                if( EventLog.SourceExists( SharedConstants.EventLogSource, "." ) )
                    EventLog.DeleteEventSource( SharedConstants.EventLogSource, "." );

                if( EventLog.Exists( SharedConstants.EventLogName ) )
                    EventLog.Delete( SharedConstants.EventLogName );
            }
            catch( Exception ex )
            {
                if( windowWrapper != null )
                    MessageBox.Show( windowWrapper, ex.Message, "Fehler!", MessageBoxButtons.OK, MessageBoxIcon.Error );
            }
        }

        /// <summary>
        /// Creating the source also creates the named log if it is missing, and an existing source
        /// is left alone, so a repeat install does not fail. Exceptions here are swallowed and do
        /// not stop the setup.
        /// </summary>
        public override void Install( System.Collections.IDictionary stateSaver )
        {
            base.Install( stateSaver );

            try
            {
                if( !EventLog.SourceExists( SharedConstants.EventLogSource, "." ) )
                    EventLog.CreateEventSource( SharedConstants.EventLogSource, SharedConstants.EventLogName );

                // Size and overflow settings are applied only when the log exists, as it does once
                // the source above was created in it.
                if( EventLog.Exists( SharedConstants.EventLogName ) )
                {
                    using( var ev = new EventLog( SharedConstants.EventLogName ) )
                    {
                        // Sets the log's size limit in kilobytes; the overflow policy then lets
                        // new entries overwrite old ones when the log is full.
                        ev.MaximumKilobytes = 10048;
                        ev.ModifyOverflowPolicy( OverflowAction.OverwriteAsNeeded, 7 );
                    }
                }
            }
            catch( Exception )
            {
            }
        }

        /// <summary>
        /// Releases the designer container created by InitializeComponent.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing && components != null )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
        #endregion

    }
}
