/*
 * Starts the Windows Forms application on a single-threaded apartment thread and runs MainFrm's
 * message loop until that window closes. If an exception escapes either startup or the loop, it is
 * replaced by one message box with troubleshooting steps, and Main then returns.
 */
using System;
using System.Windows.Forms;

namespace BlasterPlus
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            try
            {
                // Both settings must be applied before any window is created;
                // SetCompatibleTextRenderingDefault throws InvalidOperationException once a window
                // exists.
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new MainFrm());
            }
            catch (Exception)
            {
                // The exception details are discarded, so the user sees only this fixed text.
                MessageBox.Show("Failed to proceed with initializataion. Closing Blaster Plus.\r\n\r\n" +
                                        "Please check for following:\r\n" +
                                        "Verify that device is connected and powered up.\r\n" +
                                        "Verify CYUSBHX3 driver binding is successful and device is recognized in device manager.\r\n" +
                                        "Reinstall the application.\r\n\r\n\r\n" +
                                        "If the issue persists please contact Vendor customer support.\r\n\r\n" +
                                        "+1 (555) 010-0100 Ext. 2 (in the USA)\r\n" +
                                        "+1 (555) 010-0200 Ext. 2 (International)\r\n" +
                                        "or visit http://www.vendor.example/go/support");
            }
        }
    }
}
