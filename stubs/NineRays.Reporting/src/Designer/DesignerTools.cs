// Stand-in for the NineRays report designer's side windows (the designer is not served).
using System;
using System.Drawing;
using System.Windows.Forms;
using NineRays.Reporting.DOM;
using IContainerControl = NineRays.Reporting.DOM.IContainerControl;

namespace NineRays.Reporting.Designer
{
    /// <summary>Shows the designer's status text (pointer position).</summary>
    public class DesignerStatusBar : StatusBar, IDesignerTool
    {
        private ReportDesigner designer;

        public ReportDesigner Designer
        {
            get { return designer; }
            set
            {
                designer?.Tools.Remove(this);
                designer = value;
                designer?.Tools.Add(this);
            }
        }

        public void UpdateTool(DesignerToolArgs arg)
        {
        }

        public void SetStatusText(string text)
        {
            Text = text;
        }
    }

    /// <summary>Edits the selected control, page or document.</summary>
    public class DesignerPropertyGrid : PropertyGrid, IDesignerTool
    {
        private ReportDesigner designer;

        public ReportDesigner Designer
        {
            get { return designer; }
            set
            {
                designer?.Tools.Remove(this);
                designer = value;
                designer?.Tools.Add(this);
            }
        }

        public void UpdateTool(DesignerToolArgs arg)
        {
            if (SelectedObject != arg.Designer.SelectedObject) SelectedObject = arg.Designer.SelectedObject;
        }

        public void SetStatusText(string text)
        {
        }

        protected override void OnPropertyValueChanged(PropertyValueChangedEventArgs e)
        {
            base.OnPropertyValueChanged(e);
            designer?.NotifyModified();
        }
    }

    /// <summary>The document's pages and controls; picking one selects it.</summary>
    public class DesignerDocumentTree : TreeView, IDesignerTool
    {
        private ReportDesigner designer;
        private Document shown;
        private int shownCount = -1;

        public ReportDesigner Designer
        {
            get { return designer; }
            set
            {
                designer?.Tools.Remove(this);
                designer = value;
                designer?.Tools.Add(this);
            }
        }

        public void UpdateTool(DesignerToolArgs arg)
        {
            Document doc = arg.Designer.Document;
            int count = doc == null ? 0 : Count(doc);
            if (doc == shown && count == shownCount) return;
            shown = doc;
            shownCount = count;
            BeginUpdate();
            Nodes.Clear();
            if (doc != null)
            {
                TreeNode root = Nodes.Add(doc.Name ?? "Document");
                root.Tag = doc;
                foreach (Page page in doc.Pages) AddNode(root, page);
                root.ExpandAll();
            }
            EndUpdate();
        }

        private static int Count(Document doc)
        {
            int n = 0;
            foreach (Page page in doc.Pages) n += 1 + Count(page);
            return n;
        }

        private static int Count(IContainerControl container)
        {
            int n = 0;
            foreach (ReportControl c in container.Controls) n += 1 + (c is IContainerControl ? Count((IContainerControl)c) : 0);
            return n;
        }

        private static void AddNode(TreeNode parent, ReportControl control)
        {
            TreeNode node = parent.Nodes.Add(control.ToString());
            node.Tag = control;
            if (control is IContainerControl)
                foreach (ReportControl child in ((IContainerControl)control).Controls) AddNode(node, child);
        }

        public void SetStatusText(string text)
        {
        }

        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            base.OnAfterSelect(e);
            if (designer != null && e.Action != TreeViewAction.Unknown) designer.Select(e.Node.Tag);
        }
    }

    /// <summary>The names of the data sources text expressions may read.</summary>
    public class DesignerDataSourcesTree : TreeView, IDesignerTool
    {
        private ReportDesigner designer;

        public ReportDesigner Designer
        {
            get { return designer; }
            set
            {
                designer?.Tools.Remove(this);
                designer = value;
                designer?.Tools.Add(this);
            }
        }

        public void UpdateTool(DesignerToolArgs arg)
        {
            var sources = arg.Designer.DataSourceManager;
            int count = sources == null ? 0 : sources.Names.Count;
            if (count == Nodes.Count) return;
            Nodes.Clear();
            if (sources != null)
                foreach (string name in sources.Names) Nodes.Add("[" + name + "]");
        }

        public void SetStatusText(string text)
        {
        }
    }

    /// <summary>Script errors; the stand-in runs no scripts, so the list stays empty.</summary>
    public class DesignerErrorList : ListBox
    {
        public ReportDesigner Designer { get; set; }
    }

    /// <summary>Buttons for the designer's file, delete and zoom actions.</summary>
    public class DesignerToolBar : ToolStrip
    {
        private ReportDesigner designer;

        public ReportDesigner Designer
        {
            get { return designer; }
            set
            {
                designer = value;
                Items.Clear();
                if (designer == null) return;
                foreach (string name in new[] { "NewDocument", "Open", "Save", "DeleteObjects", "AddPage", "ZoomInMode", "ZoomOutMode", "ActualSize" })
                {
                    var button = new ToolStripButton(name);
                    designer.Actions[name].BindControl(button);
                    Items.Add(button);
                }
            }
        }
    }

    /// <summary>One button per report control type; the next click on the page places one.</summary>
    public class DesignerToolBox : FlowLayoutPanel
    {
        public ReportDesigner Designer { get; set; }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (!Visible || Controls.Count > 0) return;
            FlowDirection = FlowDirection.TopDown;
            foreach (Type type in ReportControl.ControlTypes)
            {
                Type t = type;
                var button = new Button { Text = t.Name, Width = Math.Max(40, Width - 10), Font = new Font(Font.FontFamily, 7f) };
                button.Click += (s, a) =>
                {
                    if (Designer != null) Designer.ToolToPlace = t;
                };
                Controls.Add(button);
            }
        }
    }
}
