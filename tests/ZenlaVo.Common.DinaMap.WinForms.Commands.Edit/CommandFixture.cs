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
        /// Answers the next open or save file dialog with the file name, as the user types it and
        /// presses the dialog's button (Mono's dialog: its form's owner holds the controls).
        /// </summary>
        public static void AnswerFileDialog(string fileName)
        {
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // Only the dialog's form once it shows and runs modal: one answered before that is lost.
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.GetType().Name == "DialogForm" && x.Visible && x.Modal);
                if (form == null)
                    return;
                timer.Dispose();
                object dialog = Field(form, "owner");
                ((ComboBox)Field(dialog, "fileNameComboBox")).Text = fileName;
                ((Button)Field(dialog, "openSaveButton")).PerformClick();
            };
            timer.Start();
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
