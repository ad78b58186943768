/*
 * Checks that accepting the options dialog saves an application preference without touching the
 * preferences of the open project. The test sets the project to the state a read-only project
 * leaves and then runs the options command. A timer closes the modal dialog after changing one
 * value. The application value must be stored, and the project's path, shapefile flag and
 * read-only state must stay as they were.
 */
using System.Linq;
using System.Windows.Forms;
using Tests.Commands;
using ZenlaVo.Common.DinaMap.Preferences;
using ZenlaVo.Common.DinaMap.WinForms.Options;
using Xunit;

namespace Tests.Options
{
    public class OptionsTests
    {
        [Fact]
        public void AcceptingTheOptionsKeepsTheOpenProjectsPreferences()
        {
            using (var f = new CommandFixture())
            {
                var document = f.Map.Document;
                // As opening a read-only project leaves them.
                document.ProjectPreferences.Path = "/tmp/proyecto.dmprj";
                document.ProjectPreferences.GenerateShapefile = true;
                document.ProjectPreferences.ReadOnly = true;
                var options = f.Command<CommandOptions>();

                // Run shows the options form modally and blocks, so a timer ticking inside its
                // message loop changes a value and accepts the form.
                var timer = new Timer { Interval = 100 };
                timer.Tick += (s, e) =>
                {
                    var form = Application.OpenForms.OfType<FormOptions>().FirstOrDefault();
                    if (form == null)
                        return;
                    // The timer disposes itself on the first tick that finds the form, so it never
                    // presses Accept twice.
                    timer.Dispose();
                    ((ApplicationPreferences)form.Preferences).Providers.MaxGeometries = 1234;
                    ((Button)form.AcceptButton).PerformClick();
                };
                timer.Start();
                f.Run(options);

                var preferences = f.Map.Resolve<IPreferencesManager>().Preferences;
                Assert.Equal(1234, preferences.Providers.MaxGeometries);
                Assert.Equal("/tmp/proyecto.dmprj", document.ProjectPreferences.Path);
                Assert.True(document.ProjectPreferences.GenerateShapefile);
                // The document's ReadOnly reflects the project's ReadOnly preference, which must
                // survive the accept.
                Assert.True(document.ReadOnly);
            }
        }
    }
}
