/*
 * Shows application messages in a status strip and in message boxes, and keeps a text log of them
 * in the temp folder. The constructor clears the strip and builds one stretching message label
 * plus right-aligned labelled panels for device count, package, firmware version, EEPROM status
 * and SS hub level. Info, error, warning and status calls write a log line before touching the UI;
 * question boxes are neither logged nor shown in the strip. The log writer is opened in the
 * constructor, kept for the object's life and closed in the finalizer.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;

namespace BlasterPlus
{
    /// <summary>
    /// CyMessageManager shows messages in the status bar and in message boxes
    /// and logs them to a session log file.
    /// </summary>
    public class CyMessageManager
    {
        #region Constructor and Destructor Methods

        /// <summary>
        /// The strip's items are cleared first, so only the panels built here remain. The log file
        /// gets a random number in its name, so separate sessions write separate files in the temp
        /// folder.
        /// </summary>
        public CyMessageManager(StatusStrip s)
        {

            m_status = s;
            m_status.Items.Clear();
            m_logFile = null;

            Random rnd = new Random();
            string fName = "blasterlog" + rnd.Next() + ".log";
            m_logFilePath = Path.Combine(Path.GetTempPath(),fName);

            // StreamWriter creates or truncates the file. It stays open for the whole session and
            // writes each entry through at once, so none is lost when the process ends.
            m_logFile = new StreamWriter(m_logFilePath);
            m_logFile.AutoFlush = true;
            // Logged before any panel exists; MakeLogEntry needs only the writer.
            MakeLogEntry("INFO:", "Starting session");

            // Add the message status panel
            m_messagePanel = new ToolStripStatusLabel();
            m_status.Items.Add(m_messagePanel);
            m_messagePanel.Alignment = ToolStripItemAlignment.Left;
            // Spring makes the message label take whatever width the right-aligned panels leave
            // free.
            m_messagePanel.Spring = true;
            m_messagePanel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            // Add device count panel
            ToolStripStatusLabel uiControlLabel = new ToolStripStatusLabel("No. of devices connected:");
            m_status.Items.Add(uiControlLabel);
            uiControlLabel.Alignment = ToolStripItemAlignment.Right;
            uiControlLabel.BorderSides = ToolStripStatusLabelBorderSides.Left;
            uiControlLabel.BorderStyle = Border3DStyle.Flat;
            m_deviceCount = new ToolStripStatusLabel();
            m_status.Items.Add(m_deviceCount);
            m_deviceCount.Alignment = ToolStripItemAlignment.Right;
            m_deviceCount.ForeColor = System.Drawing.Color.Blue;

            // Add Package Status Panel
            uiControlLabel = new ToolStripStatusLabel("Package:");
            m_status.Items.Add(uiControlLabel);
            uiControlLabel.Alignment = ToolStripItemAlignment.Right;
            uiControlLabel.BorderSides = ToolStripStatusLabelBorderSides.Left;
            uiControlLabel.BorderStyle = Border3DStyle.Flat;
            m_package = new ToolStripStatusLabel();
            m_status.Items.Add(m_package);
            m_package.Alignment = ToolStripItemAlignment.Right;
            m_package.ForeColor = System.Drawing.Color.Blue;

            // Add Firmware details Status Panel
            uiControlLabel = new ToolStripStatusLabel("HX3 F/W version:");
            m_status.Items.Add(uiControlLabel);
            uiControlLabel.Alignment = ToolStripItemAlignment.Right;
            uiControlLabel.BorderSides = ToolStripStatusLabelBorderSides.Left;
            uiControlLabel.BorderStyle = Border3DStyle.Flat;
            m_status.Items.Add(uiControlLabel);
            m_firmwareDetailsPanel = new ToolStripStatusLabel();
            m_status.Items.Add(m_firmwareDetailsPanel);
            m_firmwareDetailsPanel.Alignment = ToolStripItemAlignment.Right;
            m_firmwareDetailsPanel.ForeColor = System.Drawing.Color.Blue;

            // Add EEPROM status panel
            uiControlLabel = new ToolStripStatusLabel("EEPROM Status:");
            m_status.Items.Add(uiControlLabel);
            uiControlLabel.Alignment = ToolStripItemAlignment.Right;
            uiControlLabel.BorderSides = ToolStripStatusLabelBorderSides.Left;
            uiControlLabel.BorderStyle = Border3DStyle.Flat;
            m_eepromPanel = new ToolStripStatusLabel();
            m_status.Items.Add(m_eepromPanel);
            m_eepromPanel.Alignment = ToolStripItemAlignment.Right;
            m_eepromPanel.ForeColor = System.Drawing.Color.Blue;

            // Add SS hub level panel
            uiControlLabel = new ToolStripStatusLabel("SS Hub Level:");
            m_status.Items.Add(uiControlLabel);
            uiControlLabel.Alignment = ToolStripItemAlignment.Right;
            uiControlLabel.BorderSides = ToolStripStatusLabelBorderSides.Left;
            uiControlLabel.BorderStyle = Border3DStyle.Flat;
            m_ssHubLevel = new ToolStripStatusLabel();
            m_status.Items.Add(m_ssHubLevel);
            m_ssHubLevel.Alignment = ToolStripItemAlignment.Right;
            m_ssHubLevel.ForeColor = System.Drawing.Color.Blue;

            // Sets the panels' starting texts; each call also writes a status line to the log.
            ShowStatusMessage("Operation Successful...");
            ShowFirmwareVersion("0.0.0.0");
            ShowEEPROMStatus("NOT CONNECTED");
            ShowPackageInfo("NONE");
        }

        /// <summary>
        /// Runs when the garbage collector finalizes the object. Any exception from logging or
        /// closing is swallowed, so the finalizer never throws.
        /// </summary>
        ~CyMessageManager()
        {
            if(m_logFile != null)
            {
                try
                {
                    MakeLogEntry("INFO:", "Closing session");
                    m_logFile.Close();
                }
                catch(Exception)
                {
                    
                }

            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Logs the given message to file
        /// </summary>
        public void MakeLogEntry(string type, string message)
        {
            if(m_logFile != null)
            {
                m_logFile.WriteLine("[{0}:{1}]-{2}", type, DateTime.Now.ToString(), message);
            }
        }

        // Some convenience functions for displaying MessageBoxes
        public DialogResult ShowInfo(string message)
        {
            // Uses "Blaster Plus" as the title and an OK button.
            return ShowInfo(message, "Blaster Plus");
        }

        public DialogResult ShowInfo(string message, MessageBoxButtons buttons)
        {
            MakeLogEntry("INFO:", message);
            ShowStatusMessage(message);

            DialogResult res = MessageBox.Show(message, "Blaster Plus", buttons, MessageBoxIcon.Information);
            // Lets queued window messages such as repaints run after the dialog closes and before
            // control returns to the caller.
            Application.DoEvents();
            return res;
        }

        public DialogResult ShowInfo(string message, string title)
        {
            MakeLogEntry("INFO:", message);
            ShowStatusMessage(message);

            DialogResult res = MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Information);
            Application.DoEvents();

            return res;
        }

        public DialogResult ShowInfo(string message, string title, MessageBoxButtons buttons)
        {
            MakeLogEntry("INFO:", message);
            ShowStatusMessage(message);

            DialogResult res = MessageBox.Show(message, title, buttons, MessageBoxIcon.Information);
            Application.DoEvents();
            return res;
        }

        /// <summary>
        /// Error boxes are logged but, unlike info boxes, leave the status label unchanged.
        /// </summary>
        public DialogResult ShowError(string message)
        {
            return ShowError(message, "Blaster Plus");
        }

        public DialogResult ShowError(string message, MessageBoxButtons buttons)
        {
            MakeLogEntry("ERROR:", message);
            return MessageBox.Show(message, "Blaster Plus", buttons, MessageBoxIcon.Error);
        }

        public DialogResult ShowError(string message, string title)
        {
            MakeLogEntry("ERROR:", message);
            return MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public DialogResult ShowError(string message, string title, MessageBoxButtons buttons)
        {
            MakeLogEntry("ERROR:", message);
            return MessageBox.Show(message, title, buttons, MessageBoxIcon.Error);
        }

        public DialogResult ShowWarning(string message)
        {
            return ShowWarning(message, "Blaster Plus");
        }

        public DialogResult ShowWarning(string message, MessageBoxButtons buttons)
        {
            MakeLogEntry("WARNING:", message);
            return MessageBox.Show(message, "Blaster Plus", buttons, MessageBoxIcon.Warning);
        }

        public DialogResult ShowWarning(string message, string title)
        {
            MakeLogEntry("WARNING:", message);
            return MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        public DialogResult ShowWarning(string message, string title, MessageBoxButtons buttons)
        {
            MakeLogEntry("WARNING:", message);
            return MessageBox.Show(message, title, buttons, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Question boxes use the first open form as owner, so at least one form must be open.
        /// </summary>
        public DialogResult ShowQuestion(string message)
        {
            return ShowQuestion(message, "Blaster Plus");
        }

        public DialogResult ShowQuestion(string message, MessageBoxButtons buttons)
        {
            return MessageBox.Show(Application.OpenForms[0], message, "Blaster Plus", buttons, MessageBoxIcon.Question);
        }

        public DialogResult ShowQuestion(string message, string title)
        {
            // With only a title given, the buttons default to Yes and No rather than OK.
            return MessageBox.Show(Application.OpenForms[0], message, title, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        }

        public DialogResult ShowQuestion(string message, string title, MessageBoxButtons buttons)
        {
            return MessageBox.Show(Application.OpenForms[0], message, title, buttons, MessageBoxIcon.Question);
        }

        /// <summary>
        /// The log keeps the message with its line breaks. The label gets CR-LF pairs turned into
        /// spaces so it stays on one line, and its tooltip shows the same text.
        /// </summary>
        public void ShowStatusMessage(string message)
        {
            MakeLogEntry("STATUS:", message);
            message = message.Replace("\r\n", " ");
            m_messagePanel.Text = message;
            m_messagePanel.ToolTipText = message;
            m_messagePanel.AutoSize = true;
            // Pumps messages so the label repaints even while the caller keeps the UI thread busy.
            Application.DoEvents();

        }

        /// <summary>
        /// The remaining Show methods each log a tagged status line, set one panel's text and pump
        /// messages in the same way.
        /// </summary>
        public void ShowFirmwareVersion(string message)
        {
            MakeLogEntry("STATUS F/W Version:", message);
            m_firmwareDetailsPanel.Text = message;
            Application.DoEvents();
        }

        public void ShowEEPROMStatus(string message)
        {
            MakeLogEntry("STATUS EEPROM:", message);
            m_eepromPanel.Text = message;
            Application.DoEvents();

        }


        public void ShowPackageInfo(string package)
        {
            MakeLogEntry("STATUS PACKAGE:", package);
            m_package.Text = package;
            Application.DoEvents();

        }


        public void ShowDeviceCount(string count)
        {
            MakeLogEntry("STATUS Device Count:", count);
            m_deviceCount.Text = count;
            Application.DoEvents();
        }


        public void ShowSSHubLevel(string hubLevel)
        {
            MakeLogEntry("STATUS SS Hub Level:", hubLevel);
            m_ssHubLevel.Text = hubLevel;
            Application.DoEvents();
        }


        public void ShowLogFile()
        {
            // Pushes any buffered text to disk before another program opens the file.
            m_logFile.Flush();
            // Process.Start on a .log path opens it with whatever program the shell associates
            // with that extension. The writer stays open and writes later entries through at once.
            System.Diagnostics.Process.Start(m_logFilePath);

        }

        #endregion

        #region Private Declarations

        /// <summary>
        /// The strip passed to the constructor. This class owns its item list from then on.
        /// </summary>
        private StatusStrip m_status;
        private ToolStripStatusLabel m_messagePanel;
        private ToolStripStatusLabel m_deviceCount;
        private ToolStripStatusLabel m_firmwareDetailsPanel;
        private ToolStripStatusLabel m_eepromPanel;
        private ToolStripStatusLabel m_package;
        private ToolStripStatusLabel m_ssHubLevel;
        /// <summary>
        /// Stays open for the object's lifetime; it is only closed in the finalizer.
        /// </summary>
        private StreamWriter m_logFile;
        /// <summary>
        /// Path under the user's temp folder, kept so ShowLogFile can open the same file.
        /// </summary>
        private string m_logFilePath;

        #endregion
    }

}
