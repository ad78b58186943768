/*
 * Builds the add-on list from the default configuration file and the list of programs registered
 * for uninstall, shows one checked-list item per add-on, and runs the installer of each checked
 * one. A caller sets InsAll, Silent and IsUpdate first and then calls CompleteCheckedList, which
 * reads both lists on first use. The fields programs and installed are shared by every method.
 * Item i of chkPrograms always stands for programs[i], because the list is refilled from programs
 * in order. After an install both lists are dropped and rebuilt, so the installed marks and the
 * update filter show the new state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using AddOnInstaller.Utils;

namespace AddOnInstaller
{
    /// <summary>
    /// Lists the add-ons of the configuration file with a check box each and installs the checked ones.
    /// </summary>
    public class FrmMain : Form
    {
        /// <summary>
        /// Each path is opened under both roots in GetInstalledPrograms, so four registry locations
        /// are scanned; the Wow6432Node path is where 32-bit programs register on 64-bit Windows.
        /// </summary>
        private static readonly string[] UninstallKeys =
        {
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
            @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall"
        };

        private ReadConfig config;
        private List<InstalledPrograms> installed;
        /// <summary>
        /// Null until ReadProgramList runs; a null programs is also the signal that the lists still
        /// have to be read.
        /// </summary>
        private List<DataProgram> programs;

        private Label lblMessage;
        private CheckedListBox chkPrograms;
        private Button btnInstall;
        private Button btnCancel;

        public FrmMain()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Checks every add-on that is not installed yet.
        /// </summary>
        public bool InsAll { get; set; }

        /// <summary>
        /// Installs without showing the window.
        /// </summary>
        public bool Silent { get; set; }

        /// <summary>
        /// Only the installed add-ons whose installer holds a later version are listed, and checked.
        /// </summary>
        public bool IsUpdate { get; set; }

        /// <summary>
        /// Reads the configured add-ons and the installed programs; the form disposes itself when the
        /// configuration can't be read.
        /// </summary>
        public void ReadProgramList()
        {
            config = new ReadConfig();
            if (!config.ReadXML(XmlSerialization.GetDefaultCfgFilePath(typeof(AppConfig))))
            {
                // Disposing here lets CompleteCheckedList see IsDisposed and return false, so the
                // caller never shows a form without a configuration.
                Dispose();
                return;
            }

            installed = GetInstalledPrograms();
            programs = new List<DataProgram>();
            foreach (DataProgram program in config.Data.List)
            {
                if (!IsUpdate)
                    programs.Add(program);
                else
                {
                    // An installed entry matches when its trimmed display name starts with the
                    // add-on's name, a case- and culture-sensitive test, so "Foo 2.1 x64" matches
                    // "Foo"; the first match in registry order wins.
                    InstalledPrograms current = installed.Find(p => p.Name.Trim().StartsWith(program.Name));
                    // In update mode an add-on with no matching entry is left out; a missing
                    // installer file counts as version "0".
                    if (current != null && current.IsLaterVersion(GetInstallerVersion(program.Installer)))
                        programs.Add(program);
                }
            }
        }

        /// <summary>
        /// Fills the list; in silent mode installs the checked add-ons instead. True when the window is
        /// to be shown.
        /// </summary>
        public bool CompleteCheckedList()
        {
            if (programs == null)
                ReadProgramList();
            if (IsDisposed)
                return false;

            lblMessage.Text = config.Data.Message;
            chkPrograms.Items.Clear();
            foreach (DataProgram program in programs)
            {
                bool isInstalled = program.IsInstaled(installed);
                string text = program.Name + " - " + program.Description + (isInstalled ? " (instalado)" : "");
                // In update mode every listed item is checked; otherwise an item is checked only
                // when InsAll is set and the add-on is not installed.
                chkPrograms.Items.Add(text, IsUpdate || (InsAll && !isInstalled));
            }

            if (Silent)
            {
                InstallChecked();
                return false;
            }
            // The window is skipped only in update mode when nothing needs updating.
            return !(IsUpdate && programs.Count == 0);
        }

        private void InstallChecked()
        {
            // CheckedIndices are positions in the list; they work as indices into programs because
            // both were filled in the same order.
            foreach (int index in chkPrograms.CheckedIndices)
                programs[index].InstallProgram(Silent);
        }

        private void btnInstall_Click(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            InstallChecked();
            Cursor = Cursors.Default;
            // Clearing programs makes CompleteCheckedList read the configuration and the registry
            // again, so newly installed add-ons get their mark.
            programs = null;
            CompleteCheckedList();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Name and version of the programs registered for uninstall, for the machine and the user.
        /// </summary>
        private static List<InstalledPrograms> GetInstalledPrograms()
        {
            List<InstalledPrograms> list = new List<InstalledPrograms>();
            foreach (RegistryKey root in new[] { Registry.LocalMachine, Registry.CurrentUser })
            {
                foreach (string path in UninstallKeys)
                {
                    using (RegistryKey uninstall = root.OpenSubKey(path))
                    {
                        if (uninstall == null)
                            continue;
                        foreach (string name in uninstall.GetSubKeyNames())
                        {
                            using (RegistryKey key = uninstall.OpenSubKey(name))
                            {
                                string displayName = key?.GetValue("DisplayName") as string;
                                // A subkey that can't be opened, or that has no DisplayName, is
                                // skipped; a missing DisplayVersion is stored as "0".
                                if (!String.IsNullOrEmpty(displayName))
                                    list.Add(new InstalledPrograms(displayName, key.GetValue("DisplayVersion") as string ?? "0"));
                            }
                        }
                    }
                }
            }
            return list;
        }

        private static string GetInstallerVersion(string installer)
        {
            // A missing installer, or one without a product version, gives "0" rather than an
            // exception.
            if (!File.Exists(installer))
                return "0";
            return FileVersionInfo.GetVersionInfo(installer).ProductVersion ?? "0";
        }

        private void InitializeComponent()
        {
            this.lblMessage = new Label();
            this.chkPrograms = new CheckedListBox();
            this.btnInstall = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            // 
            // lblMessage
            // 
            this.lblMessage.Dock = DockStyle.Top;
            this.lblMessage.Height = 48;
            this.lblMessage.Padding = new Padding(6);
            // 
            // chkPrograms
            // 
            this.chkPrograms.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.chkPrograms.CheckOnClick = true;
            this.chkPrograms.Location = new System.Drawing.Point(6, 54);
            this.chkPrograms.Size = new System.Drawing.Size(420, 220);
            // 
            // btnInstall
            // 
            this.btnInstall.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnInstall.Location = new System.Drawing.Point(270, 282);
            this.btnInstall.Size = new System.Drawing.Size(75, 25);
            this.btnInstall.Text = "Instalar";
            this.btnInstall.Click += new EventHandler(this.btnInstall_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnCancel.Location = new System.Drawing.Point(351, 282);
            this.btnCancel.Size = new System.Drawing.Size(75, 25);
            this.btnCancel.Text = "Cerrar";
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // FrmMain
            // 
            this.ClientSize = new System.Drawing.Size(432, 313);
            this.Controls.Add(this.chkPrograms);
            this.Controls.Add(this.btnInstall);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.lblMessage);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Instalador de complementos";
            this.ResumeLayout(false);
        }
    }
}
