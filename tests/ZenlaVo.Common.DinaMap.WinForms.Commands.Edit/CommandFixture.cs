using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Tests.DinaMap;
using Tests.DinaMapWinForms;
using ZenlaVo.Common.DinaMap;
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;

namespace Tests.Commands
{
    /// <summary>
    /// The viewer of <see cref="ViewerFixture"/> with the program's commands resolved from its
    /// container, as the program's container makes them, and the user's clicks and keys handed to
    /// them through the canvas and the command manager.
    /// </summary>
    public sealed class CommandFixture : IDisposable
    {
        public readonly ViewerFixture Viewer = new ViewerFixture();

        public CommandFixture()
        {
            Viewer.Map.Container.AddComponent(typeof(IPointProvidersService), typeof(PointProvidersService), Lifestyle.Singleton);
            Viewer.Map.Container.AddComponentInstance(typeof(ICommandManager), typeof(TestCommandManager), Viewer.Commands);
            Viewer.Commands.ProcessKeyboardEvents = true;
        }

        public MapFixture Map { get { return Viewer.Map; } }

        public T Command<T>() where T : ICommand
        {
            Map.Container.AddComponent(typeof(T), Lifestyle.Singleton);
            return Map.Resolve<T>();
        }

        public void Run(ICommand command)
        {
            Viewer.Commands.ExecuteCommand(command);
        }

        /// <summary>
        /// A left click on the canvas at the map point, as the user makes it.
        /// </summary>
        public void Click(double x, double y)
        {
            IntPoint p = Map.Document.SelectedVisualization.Trf.VectorToViewer(new DoublePoint(MapFixture.Srid, x, y), MapFixture.Srid);
            var args = new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0);
            Raise("OnMouseDown", args);
            Raise("OnMouseUp", args);
        }

        /// <summary>Every control inside the given one, at any depth.</summary>
        public static System.Collections.Generic.IEnumerable<Control> Descendants(Control control)
        {
            return control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Descendants(c)));
        }

        public void Key(Keys key)
        {
            Viewer.Commands.OnKeyDown(Viewer.Viewer, Viewer.Canvas, Viewer.Viewer.Painter, Map.Document.SelectedVisualization.Trf, new KeyEventArgs(key));
        }

        /// <summary>
        /// Answers each open or save file dialog that shows until it is disposed with the file name,
        /// as the user types it and presses the dialog's button (Mono's dialog: its form's owner
        /// holds the controls). Any other modal form that shows meanwhile, a message box or an
        /// error, is closed and its texts kept in <see cref="FileDialogAnswer.Others"/>, so that a
        /// run reports it instead of waiting for a user.
        /// </summary>
        public static FileDialogAnswer AnswerFileDialog(string fileName)
        {
            // Mono's dialog opens in the folder it kept from an earlier run (~/.mono/mwf_config) and
            // spins without end when that folder is gone: it starts in the current folder instead.
            typeof(Form).Assembly.GetType("System.Windows.Forms.MWFConfig")?.GetMethod("SetValue")
                .Invoke(null, new object[] { "FileDialog", "LastFolder", Environment.CurrentDirectory });
            var answer = new FileDialogAnswer();
            answer.Timer.Tick += (s, e) =>
            {
                var modal = Application.OpenForms.Cast<Form>().Where(x => x.Visible && x.Modal).ToList();
                Form fileDialog = modal.FirstOrDefault(x => x.GetType().Name == "DialogForm");
                foreach (Form form in modal.Where(x => x != fileDialog))
                {
                    answer.Others.Add(string.Join(" | ", new[] { form.Text, Field(form, "msgbox_text") as string }.Concat(Descendants(form).Select(c => c.Text)).Where(t => !string.IsNullOrEmpty(t))));
                    form.Close();
                }
                if (fileDialog == null)
                    return;
                // After any other form the dialog is cancelled; else it is answered again on each
                // tick while it stays open, as one answered before it runs is lost.
                if (answer.Others.Count > 0)
                {
                    fileDialog.Close();
                    return;
                }
                object dialog = Field(fileDialog, "owner");
                ((ComboBox)Field(dialog, "fileNameComboBox")).Text = fileName;
                ((Button)Field(dialog, "openSaveButton")).PerformClick();
            };
            answer.Timer.Start();
            return answer;
        }

        public sealed class FileDialogAnswer : IDisposable
        {
            public readonly Timer Timer = new Timer { Interval = 100 };
            public readonly System.Collections.Generic.List<string> Others = new System.Collections.Generic.List<string>();

            public void Dispose()
            {
                Timer.Dispose();
            }
        }

        private static object Field(object target, string name)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (field != null)
                    return field.GetValue(target);
            }
            return null;
        }

        private void Raise(string method, EventArgs args)
        {
            typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Viewer.Canvas, new object[] { args });
        }

        public void Dispose()
        {
            Viewer.Dispose();
        }
    }
}
