/*
 * Tests the add-on installer's main form and its version comparison against a fixture built fresh
 * for each test. The constructor writes a config at the form's default config path listing two
 * add-ons, Visor and Editor, each with a shell script as installer. It also writes a registry
 * entry under the current user's Uninstall key that marks Editor 1.0 as installed. Each script
 * appends its own name and arguments to a log file, so a test can see which installers ran and
 * with what arguments. Dispose removes the registry entry and the temporary folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AddOnInstaller;
using AddOnInstaller.Utils;
using Microsoft.Win32;
using Xunit;

namespace Tests.AddOnInstallerTests
{
    public class FrmMainTests : IDisposable
    {
        /// <summary>
        /// The constructor writes DisplayName "Editor 1.0" here, and the tests expect Editor to
        /// count as installed because of this entry.
        /// </summary>
        private const string InstalledKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\TestsEditor";
        /// <summary>
        /// The Guid's "N" format gives 32 hex digits with no hyphens, so the folder name is valid
        /// and not shared with other tests.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "addon-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// FrmMain is given no config path, so the config has to be written to this default
        /// location; the third test overwrites it with broken XML.
        /// </summary>
        private readonly string cfgFile = XmlSerialization.GetDefaultCfgFilePath(typeof(AppConfig));
        private readonly string log;

        public FrmMainTests()
        {
            Directory.CreateDirectory(dir);
            log = Path.Combine(dir, "ran.txt");
            ReadConfig config = new ReadConfig();
            config.Data.Message = "Complementos";
            // The arguments are name, description, version, installer path and extra arguments;
            // the assertions expect "Visor - Visor de mapas" in the list and "a b" after the
            // silent switch.
            config.Data.List.Add(new DataProgram("Visor", "Visor de mapas", "1.0", Installer("visor.sh"), "a b"));
            config.Data.List.Add(new DataProgram("Editor", "Editor de capas", "1.0", Installer("editor.sh"), ""));
            config.WriteXML(cfgFile);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(InstalledKey))
            {
                key.SetValue("DisplayName", "Editor 1.0");
                key.SetValue("DisplayVersion", "1.0");
            }
        }

        private string Installer(string name)
        {
            string path = Path.Combine(dir, name);
            // Each run appends one line, the script's file name followed by its arguments, for
            // example "visor.sh /VERYSILENT a b".
            File.WriteAllText(path, "#!/bin/sh\necho \"$(basename $0) $@\" >> " + log + "\n");
            // The script has to be executable before the form starts it, so this waits for chmod
            // to finish.
            System.Diagnostics.Process.Start("chmod", "+x " + path).WaitForExit();
            return path;
        }

        public void Dispose()
        {
            // Passing false means no exception is thrown if the key is already gone.
            Registry.CurrentUser.DeleteSubKeyTree(InstalledKey, false);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ListShowsEveryAddOnAndMarksTheInstalledOne()
        {
            using (FrmMain frm = new FrmMain())
            {
                Assert.True(frm.CompleteCheckedList());
                CheckedListBox list = frm.Controls.OfType<CheckedListBox>().Single();
                Assert.Equal(new[] { "Visor - Visor de mapas", "Editor - Editor de capas (instalado)" }, list.Items.Cast<string>());
                // Nothing starts checked, not even the add-ons that are not installed.
                Assert.Empty(list.CheckedIndices);
                Assert.Equal("Complementos", frm.Controls.OfType<Label>().Single().Text);
            }
        }

        [Fact]
        public void SilentAllRunsTheInstallersOfTheAddOnsNotInstalled()
        {
            using (FrmMain frm = new FrmMain { InsAll = true, Silent = true })
            {
                Assert.False(frm.CompleteCheckedList());
            }
            // Only Visor's installer ran, since Editor is installed. The silent switch comes
            // before the configured arguments.
            Assert.Equal(new[] { "visor.sh /VERYSILENT a b" }, File.ReadAllLines(log));
        }

        [Fact]
        public void AConfigThatCantBeReadShowsItsMessageAndClosesTheForm()
        {
            File.WriteAllText(cfgFile, "<AppConfig><List>");
            string shown = null;
            // ReadProgramList blocks in a modal message box, and a Windows Forms timer still ticks
            // during that modal loop. On a tick it reads the box's text from the private field
            // msgbox_text and closes the box, which lets the call return.
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
                    if (box == null) return;
                    shown = (string)box.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(box);
                    box.Close();
                };
                timer.Start();
                FrmMain frm = new FrmMain();
                frm.ReadProgramList();
                // After the message is closed, a config that cannot be read leaves the form
                // disposed.
                Assert.True(frm.IsDisposed);
            }
            Assert.StartsWith("Imposible leer el archivo de configuracion.", shown);
        }

        [Fact]
        public void LaterVersionComparesEachPartAsANumber()
        {
            InstalledPrograms installed = new InstalledPrograms("Editor", "1.2");
            // Each part is compared as a number: 10 > 2, so 1.10 is later than 1.2 even though
            // "1.10" sorts before "1.2" as a string.
            Assert.True(installed.IsLaterVersion("1.10"));
            // With equal leading parts, the extra part makes 1.2.1 later than 1.2. An equal
            // version, or a lower one such as 1.1.9, is not later.
            Assert.True(installed.IsLaterVersion("1.2.1"));
            Assert.False(installed.IsLaterVersion("1.2"));
            Assert.False(installed.IsLaterVersion("1.1.9"));
        }
    }
}
