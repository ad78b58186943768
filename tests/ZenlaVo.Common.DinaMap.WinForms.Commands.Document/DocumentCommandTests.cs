/*
 * Tests of document commands run through CommandFixture. They cover saving a document
 * configuration to a file and loading it in a fresh fixture, and saving ambient view settings when
 * no application data folder exists yet. They also check that a view file name is cleared after it
 * fails to load. AnswerFileDialog answers file dialogs with a given path, and its Others list
 * collects any other dialog shown, which must stay empty.
 */
using System;
using System.IO;
using System.Linq;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.WinForms.Commands.Document;
using ZenlaVo.Common.Types.Geometry;
using Xunit;

namespace Tests.Commands
{
    public class DocumentCommandTests
    {
        [Fact]
        public void ADocumentConfigurationSavedAsAFileIsLoadedBack()
        {
            string project = Path.Combine(Path.GetTempPath(), "project-" + Guid.NewGuid().ToString("N") + ".dmprj");
            try
            {
                using (var f = new CommandFixture())
                {
                    // Both the saving and the loading fixture get a DefaultXmlSigning, so both
                    // sides use the same signing.
                    f.Viewer.Framework.XmlSigning = new DefaultXmlSigning();
                    var saveAs = f.Command<CommandSaveDocumentConfigAs>();
                    f.Map.CreateSquaresLayer("Parcelas", new DoublePoint(0, 0));
                    // One layer named Parcelas and one view named Norte are what the loading half
                    // expects to find again.
                    f.Viewer.ShowView(new DoubleBox(-10, -10, 90, 50)).Visualization.Name = "Norte";

                    using (var answer = CommandFixture.AnswerFileDialog(project))
                    {
                        f.Run(saveAs);
                        // Any unexpected dialog fails the test, with the joined Others texts as
                        // the message.
                        Assert.True(answer.Others.Count == 0, string.Join(Environment.NewLine, answer.Others));
                    }
                    Assert.True(File.Exists(project));
                }
                // A new fixture starts without the first one's layer and view, so they can only
                // come from the saved file.
                using (var f = new CommandFixture())
                {
                    f.Viewer.Framework.XmlSigning = new DefaultXmlSigning();
                    var load = f.Command<CommandLoadDocumentConfig>();
                    // The blank document a program starts with: nothing to ask about saving.
                    f.Map.Document.Modified = false;

                    using (var answer = CommandFixture.AnswerFileDialog(project))
                    {
                        f.Run(load);
                        Assert.True(answer.Others.Count == 0, string.Join(Environment.NewLine, answer.Others));
                    }

                    Assert.Equal(project, f.Map.Document.ProjectFileName);
                    Assert.Equal("Parcelas", f.Map.Document.VectorLayers.Single().LayerName);
                    Assert.Equal("Norte", f.Map.Document.Visualizations.Single().Name);
                }
            }
            finally
            {
                File.Delete(project);
            }
        }

        [Fact]
        public void ViewSettingsOfANamedProjectAreSavedOnAFirstRun()
        {
            string project = Path.Combine(Path.GetTempPath(), "project-" + Guid.NewGuid().ToString("N") + ".dmprj");
            // A user who never ran the program: no folder of its own under the application data.
            string appData = Path.Combine(Path.GetTempPath(), "appdata-" + Guid.NewGuid().ToString("N"));
            // XDG_CONFIG_HOME points the user's application data at a folder not yet created. The
            // old value is put back in finally.
            string oldAppData = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);
            try
            {
                using (var f = new CommandFixture())
                {
                    f.Map.CreateSquaresLayer("Parcelas", new DoublePoint(0, 0));
                    // The document is first saved under a project name, and the check below
                    // expects that name among the keys of the loaded ambient settings.
                    f.Map.Document.SaveDocument(project, true);

                    // This call must create its own storage, since the folder under appData does
                    // not exist yet.
                    DocumentOperations.SaveDocumentAmbientSettings(f.Map.Document);

                    Assert.Contains(project, DocumentOperations.LoadAmbientSettings().Keys);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldAppData);
                File.Delete(project);
                if (Directory.Exists(appData))
                    Directory.Delete(appData, true);
            }
        }

        [Fact]
        public void AViewFileThatFailsToLoadIsNotKeptForTheNextActivation()
        {
            string view = Path.Combine(Path.GetTempPath(), "view-" + Guid.NewGuid().ToString("N") + ".dmcfg");
            try
            {
                // The file exists but holds no view, so running the command must throw.
                File.WriteAllText(view, "not a view");
                using (var f = new CommandFixture())
                {
                    var load = f.Command<CommandLoadViewConfig>();
                    load.ConfigFile = view;

                    Assert.ThrowsAny<Exception>(() => f.Run(load));
                    // After the failure, ConfigFile must be empty, so a later activation does not
                    // try the same file again.
                    Assert.True(string.IsNullOrEmpty(load.ConfigFile));
                }
            }
            finally
            {
                File.Delete(view);
            }
        }
    }
}
