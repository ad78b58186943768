using System.Drawing;
using System.Windows.Forms;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.Preferences;
using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.DinaMap.WinForms.Options {
    /// <summary>
    /// Dialogo de opciones: edita una copia de las preferencias de la aplicaci&oacute;n. El
    /// &aacute;rbol muestra sus secciones (<see cref="PreferencesParser"/>) y la rejilla las
    /// propiedades de la secci&oacute;n elegida; con Aceptar, <see cref="Preferences"/> es la copia
    /// editada.
    /// </summary>
    public class FormOptions : Form {
        private readonly TreeView treeView;
        private readonly PropertyGrid propertyGrid;

        public FormOptions(IFramework framework) {
            var preferences = framework.PreferencesManager.ClonePreferences();
            // The XML copy leaves out what is not stored (the open project's preferences, the
            // croquis mode): the copy keeps the current ones, so Aceptar changes neither.
            preferences.ProjectPreferences = framework.PreferencesManager.Preferences.ProjectPreferences;
            preferences.ModeCroquis = framework.PreferencesManager.Preferences.ModeCroquis;
            Preferences = preferences;

            treeView = new TreeView { Dock = DockStyle.Fill, HideSelection = false, ShowNodeToolTips = true };
            propertyGrid = new PropertyGrid { Dock = DockStyle.Fill, ToolbarVisible = false };
            var split = new SplitContainer { Dock = DockStyle.Fill };
            split.Panel1.Controls.Add(treeView);
            split.Panel2.Controls.Add(propertyGrid);

            var buttonOK = new Button { Text = "Aceptar", DialogResult = DialogResult.OK, Size = new Size(90, 26), Anchor = AnchorStyles.Top | AnchorStyles.Right };
            var buttonCancel = new Button { Text = "Cancelar", DialogResult = DialogResult.Cancel, Size = new Size(90, 26), Anchor = AnchorStyles.Top | AnchorStyles.Right };
            var panel = new Panel { Dock = DockStyle.Bottom, Height = 36 };
            panel.Controls.Add(buttonOK);
            panel.Controls.Add(buttonCancel);

            Controls.Add(split);
            Controls.Add(panel);
            Text = "Opciones";
            ClientSize = new Size(640, 440);
            // Set once the container has the form's width: a smaller one would keep it short and
            // then share the width out in proportion, leaving the grid narrow.
            split.SplitterDistance = 200;
            buttonOK.Location = new Point(panel.Width - 190, 5);
            buttonCancel.Location = new Point(panel.Width - 95, 5);
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MinimizeBox = false;
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;

            treeView.Nodes.AddRange(new PreferencesParser(framework).GetTreeNodes(Preferences));
            treeView.AfterSelect += (s, e) => propertyGrid.SelectedObject = e.Node.Tag;
            Helpers.Translate(this);
        }

        /// <summary>
        /// La copia de las preferencias que edita el di&aacute;logo.
        /// </summary>
        public IPreferences Preferences { get; private set; }
    }
}
