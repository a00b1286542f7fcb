namespace BlasterPlus
{
    partial class MainFrm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.m_menuStrip = new System.Windows.Forms.MenuStrip();
            this.m_fileMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.m_openFirmwareMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_showLogMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_exitMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_programMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.m_programFirmwareMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_programConfigurationMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_programFirmwareAndConfigurationMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_eraseEEPROMMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_deviceGroup = new System.Windows.Forms.GroupBox();
            this.m_deviceList = new System.Windows.Forms.ListBox();
            this.m_configurationGroup = new System.Windows.Forms.GroupBox();
            this.m_configurationPanel = new System.Windows.Forms.Panel();
            this.m_statusStrip = new System.Windows.Forms.StatusStrip();
            this.m_toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.m_menuStrip.SuspendLayout();
            this.m_deviceGroup.SuspendLayout();
            this.m_configurationGroup.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_menuStrip
            // 
            this.m_menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_fileMenu,
            this.m_programMenu});
            this.m_menuStrip.Location = new System.Drawing.Point(0, 0);
            this.m_menuStrip.Name = "m_menuStrip";
            this.m_menuStrip.Size = new System.Drawing.Size(960, 24);
            this.m_menuStrip.TabIndex = 0;
            // 
            // m_fileMenu
            // 
            this.m_fileMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_openFirmwareMenuItem,
            this.m_showLogMenuItem,
            this.m_exitMenuItem});
            this.m_fileMenu.Name = "m_fileMenu";
            this.m_fileMenu.Text = "&File";
            // 
            // m_openFirmwareMenuItem
            // 
            this.m_openFirmwareMenuItem.Name = "m_openFirmwareMenuItem";
            this.m_openFirmwareMenuItem.Text = "&Open firmware...";
            this.m_openFirmwareMenuItem.Click += new System.EventHandler(this.m_openFirmwareMenuItem_Click);
            // 
            // m_showLogMenuItem
            // 
            this.m_showLogMenuItem.Name = "m_showLogMenuItem";
            this.m_showLogMenuItem.Text = "Show &log";
            this.m_showLogMenuItem.Click += new System.EventHandler(this.m_showLogMenuItem_Click);
            // 
            // m_exitMenuItem
            // 
            this.m_exitMenuItem.Name = "m_exitMenuItem";
            this.m_exitMenuItem.Text = "E&xit";
            this.m_exitMenuItem.Click += new System.EventHandler(this.m_exitMenuItem_Click);
            // 
            // m_programMenu
            // 
            this.m_programMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_programFirmwareMenuItem,
            this.m_programConfigurationMenuItem,
            this.m_programFirmwareAndConfigurationMenuItem,
            this.m_eraseEEPROMMenuItem});
            this.m_programMenu.Name = "m_programMenu";
            this.m_programMenu.Text = "&Program";
            // 
            // m_programFirmwareMenuItem
            // 
            this.m_programFirmwareMenuItem.Name = "m_programFirmwareMenuItem";
            this.m_programFirmwareMenuItem.Text = "Program &firmware";
            this.m_programFirmwareMenuItem.Click += new System.EventHandler(this.m_programFirmwareMenuItem_Click);
            // 
            // m_programConfigurationMenuItem
            // 
            this.m_programConfigurationMenuItem.Name = "m_programConfigurationMenuItem";
            this.m_programConfigurationMenuItem.Text = "Program &configuration";
            this.m_programConfigurationMenuItem.Click += new System.EventHandler(this.m_programConfigurationMenuItem_Click);
            // 
            // m_programFirmwareAndConfigurationMenuItem
            // 
            this.m_programFirmwareAndConfigurationMenuItem.Name = "m_programFirmwareAndConfigurationMenuItem";
            this.m_programFirmwareAndConfigurationMenuItem.Text = "Program firmware + c&onfiguration";
            this.m_programFirmwareAndConfigurationMenuItem.Click += new System.EventHandler(this.m_programFirmwareAndConfigurationMenuItem_Click);
            // 
            // m_eraseEEPROMMenuItem
            // 
            this.m_eraseEEPROMMenuItem.Name = "m_eraseEEPROMMenuItem";
            this.m_eraseEEPROMMenuItem.Text = "&Erase EEPROM";
            this.m_eraseEEPROMMenuItem.Click += new System.EventHandler(this.m_eraseEEPROMMenuItem_Click);
            // 
            // m_deviceGroup
            // 
            this.m_deviceGroup.Controls.Add(this.m_deviceList);
            this.m_deviceGroup.Dock = System.Windows.Forms.DockStyle.Left;
            this.m_deviceGroup.Name = "m_deviceGroup";
            this.m_deviceGroup.Size = new System.Drawing.Size(320, 400);
            this.m_deviceGroup.TabIndex = 1;
            this.m_deviceGroup.TabStop = false;
            this.m_deviceGroup.Text = "Devices";
            // 
            // m_deviceList
            // 
            this.m_deviceList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_deviceList.Name = "m_deviceList";
            this.m_deviceList.TabIndex = 0;
            this.m_deviceList.SelectedIndexChanged += new System.EventHandler(this.m_deviceList_SelectedIndexChanged);
            // 
            // m_configurationGroup
            // 
            this.m_configurationGroup.Controls.Add(this.m_configurationPanel);
            this.m_configurationGroup.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_configurationGroup.Name = "m_configurationGroup";
            this.m_configurationGroup.TabIndex = 2;
            this.m_configurationGroup.TabStop = false;
            this.m_configurationGroup.Text = "Configuration";
            // 
            // m_configurationPanel
            // 
            this.m_configurationPanel.AutoScroll = true;
            this.m_configurationPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_configurationPanel.Name = "m_configurationPanel";
            this.m_configurationPanel.TabIndex = 0;
            // 
            // m_statusStrip
            // 
            this.m_statusStrip.Name = "m_statusStrip";
            this.m_statusStrip.TabIndex = 3;
            // 
            // MainFrm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1000, 460);
            this.Controls.Add(this.m_configurationGroup);
            this.Controls.Add(this.m_deviceGroup);
            this.Controls.Add(this.m_statusStrip);
            this.Controls.Add(this.m_menuStrip);
            this.MainMenuStrip = this.m_menuStrip;
            this.Name = "MainFrm";
            this.Text = "Blaster Plus";
            this.Load += new System.EventHandler(this.MainFrm_Load);
            this.m_menuStrip.ResumeLayout(false);
            this.m_menuStrip.PerformLayout();
            this.m_deviceGroup.ResumeLayout(false);
            this.m_configurationGroup.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.MenuStrip m_menuStrip;
        private System.Windows.Forms.ToolStripMenuItem m_fileMenu;
        private System.Windows.Forms.ToolStripMenuItem m_openFirmwareMenuItem;
        private System.Windows.Forms.ToolStripMenuItem m_showLogMenuItem;
        private System.Windows.Forms.ToolStripMenuItem m_exitMenuItem;
        private System.Windows.Forms.ToolStripMenuItem m_programMenu;
        internal System.Windows.Forms.ToolStripMenuItem m_programFirmwareMenuItem;
        internal System.Windows.Forms.ToolStripMenuItem m_programConfigurationMenuItem;
        internal System.Windows.Forms.ToolStripMenuItem m_programFirmwareAndConfigurationMenuItem;
        internal System.Windows.Forms.ToolStripMenuItem m_eraseEEPROMMenuItem;
        private System.Windows.Forms.GroupBox m_deviceGroup;
        internal System.Windows.Forms.ListBox m_deviceList;
        private System.Windows.Forms.GroupBox m_configurationGroup;
        private System.Windows.Forms.Panel m_configurationPanel;
        internal System.Windows.Forms.StatusStrip m_statusStrip;
        private System.Windows.Forms.ToolTip m_toolTip;
    }
}
