// Stand-in for the NineRays report designer (the designer is not served): a plain page editor
// that shows a page, places, selects, moves and deletes controls, and opens and saves templates.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using NineRays.Basics.Drawing;
using NineRays.Reporting.Components;
using NineRays.Reporting.DOM;
using IContainerControl = NineRays.Reporting.DOM.IContainerControl;
using NineRays.Reporting.Encoding;
using NineRays.Reporting.Windows.Forms;

namespace NineRays.Reporting.Designer
{
    public class DesignerToolArgs : EventArgs
    {
        public DesignerToolArgs(ReportDesigner designer)
        {
            Designer = designer;
        }

        public ReportDesigner Designer { get; private set; }
    }

    /// <summary>A window part that follows the designer: it is told when the document or the
    /// selection changes and when the designer has a status text.</summary>
    public interface IDesignerTool
    {
        void UpdateTool(DesignerToolArgs arg);

        void SetStatusText(string text);
    }

    public class ReportDesigner : UserControl
    {
        private const int PageMargin = 20;
        private Document document;
        private int pageNumber;
        private float zoom = 1f;
        private object selected;
        private Point dragStart;
        private PointF dragLocation;
        private bool dragging;

        public ReportDesigner()
        {
            DoubleBuffered = true;
            AutoScroll = true;
            BackColor = Color.DarkGray;
            DocFileName = "";
            Tools = new List<IDesignerTool>();
            Actions = new ActionCollection();
            Actions.Add(new Windows.Forms.Action("NewDocument", NewDocument));
            Actions.Add(new Windows.Forms.Action("Open", OpenDocument));
            Actions.Add(new Windows.Forms.Action("Save", Save));
            Actions.Add(new Windows.Forms.Action("SaveAs", SaveAs));
            Actions.Add(new Windows.Forms.Action("DeleteObjects", DeleteSelected));
            Actions.Add(new Windows.Forms.Action("AddPage", AddPage));
            Actions.Add(new Windows.Forms.Action("DeletePage", DeletePage));
            Actions.Add(new Windows.Forms.Action("ZoomInMode", () => Zoom *= 1.25f));
            Actions.Add(new Windows.Forms.Action("ZoomOutMode", () => Zoom /= 1.25f));
            Actions.Add(new Windows.Forms.Action("ActualSize", () => Zoom = 1f));
            Actions.Add(new Windows.Forms.Action("BringToFront", () => MoveSelected(int.MaxValue)));
            Actions.Add(new Windows.Forms.Action("SendToBack", () => MoveSelected(int.MinValue)));
            Actions.Add(new Windows.Forms.Action("MoveForward", () => MoveSelected(1)));
            Actions.Add(new Windows.Forms.Action("MoveBack", () => MoveSelected(-1)));
        }

        [Browsable(false)]
        public ActionCollection Actions { get; private set; }

        [Browsable(false)]
        public List<IDesignerTool> Tools { get; private set; }

        [Browsable(false)]
        public DataSourceManager DataSourceManager { get; set; }

        public string DocFileName { get; set; }

        [Browsable(false)]
        public bool IsModified { get; set; }

        /// <summary>The control type the next click on the page places; null selects.</summary>
        [Browsable(false)]
        public Type ToolToPlace { get; set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Document Document
        {
            get { return document; }
            set
            {
                document = value;
                pageNumber = 0;
                selected = null;
                IsModified = false;
                DocumentChanged();
            }
        }

        public int PageNumber
        {
            get { return pageNumber; }
            set
            {
                pageNumber = value;
                DocumentChanged();
            }
        }

        [Browsable(false)]
        public Page CurrentPage
        {
            get { return document != null && pageNumber >= 0 && pageNumber < document.Pages.Count ? document.Pages[pageNumber] : null; }
        }

        public float Zoom
        {
            get { return zoom; }
            set
            {
                zoom = Math.Max(0.1f, Math.Min(8f, value));
                DocumentChanged();
            }
        }

        /// <summary>The selected control, page or document.</summary>
        [Browsable(false)]
        public object SelectedObject
        {
            get { return selected; }
        }

        public void Select(object item)
        {
            selected = item;
            ReportControl control = item as ReportControl;
            if (control != null && document != null && control.Page != null)
                pageNumber = Math.Max(0, document.Pages.IndexOf(control.Page));
            UpdateTools();
        }

        public void SaveDocument()
        {
            if (document == null || string.IsNullOrEmpty(DocFileName)) return;
            TemplateSerializer.Save(document, DocFileName);
            IsModified = false;
            SetStatusText("Saved " + DocFileName);
        }

        /// <summary>Called by the tools after they changed the document.</summary>
        public void NotifyModified()
        {
            IsModified = true;
            UpdateTools();
        }

        private void DocumentChanged()
        {
            Page page = CurrentPage;
            AutoScrollMinSize = page == null ? Size.Empty : new Size((int)(page.Size.Width * zoom) + 2 * PageMargin, (int)(page.Size.Height * zoom) + 2 * PageMargin);
            UpdateTools();
        }

        private void UpdateTools()
        {
            Invalidate();
            var args = new DesignerToolArgs(this);
            foreach (IDesignerTool tool in Tools.ToArray()) tool.UpdateTool(args);
        }

        private void SetStatusText(string text)
        {
            foreach (IDesignerTool tool in Tools.ToArray()) tool.SetStatusText(text);
        }

        private void NewDocument()
        {
            var doc = new Document { Name = "doc1" };
            doc.Pages.Add(new Page { Name = "page1" });
            Document = doc;
            DocFileName = "";
        }

        private void OpenDocument()
        {
            using (var dialog = new OpenFileDialog())
            {
                if (dialog.ShowDialog() != DialogResult.OK) return;
                Document = TemplateSerializer.Load(dialog.FileName);
                DocFileName = dialog.FileName;
            }
        }

        private void Save()
        {
            if (string.IsNullOrEmpty(DocFileName)) SaveAs();
            else SaveDocument();
        }

        private void SaveAs()
        {
            using (var dialog = new SaveFileDialog())
            {
                if (dialog.ShowDialog() != DialogResult.OK) return;
                DocFileName = dialog.FileName;
                SaveDocument();
            }
        }

        private void AddPage()
        {
            if (document == null) return;
            document.Pages.Add(new Page { Name = "page" + (document.Pages.Count + 1) });
            pageNumber = document.Pages.Count - 1;
            NotifyModified();
        }

        private void DeletePage()
        {
            if (CurrentPage == null || document.Pages.Count < 2) return;
            document.Pages.RemoveAt(pageNumber);
            pageNumber = Math.Min(pageNumber, document.Pages.Count - 1);
            selected = null;
            NotifyModified();
        }

        private void DeleteSelected()
        {
            var control = selected as ReportControl;
            if (control == null || control is Page || control.Parent == null) return;
            control.Parent.Controls.Remove(control);
            selected = null;
            NotifyModified();
        }

        private void MoveSelected(int by)
        {
            var control = selected as ReportControl;
            if (control == null || control.Parent == null) return;
            DOM.ControlCollection controls = control.Parent.Controls;
            int index = controls.IndexOf(control);
            long target = Math.Max(0, Math.Min(controls.Count - 1, (long)index + by));
            controls.RemoveAt(index);
            controls.Insert((int)target, control);
            NotifyModified();
        }

        private PointF ToPage(Point p)
        {
            return new PointF((p.X - AutoScrollPosition.X - PageMargin) / zoom, (p.Y - AutoScrollPosition.Y - PageMargin) / zoom);
        }

        private static ReportControl HitTest(IContainerControl container, PointF p)
        {
            var controls = container.Controls;
            for (int i = controls.Count - 1; i >= 0; i--)
            {
                ReportControl c = controls[i];
                if (!c.Bounds.Contains(p)) continue;
                if (c is IContainerControl)
                {
                    ReportControl inner = HitTest((IContainerControl)c, new PointF(p.X - c.Location.X, p.Y - c.Location.Y));
                    if (inner != null) return inner;
                }
                return c;
            }
            return null;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            Page page = CurrentPage;
            if (page == null) return;
            PointF p = ToPage(e.Location);
            if (ToolToPlace != null)
            {
                var control = (ReportControl)Activator.CreateInstance(ToolToPlace);
                control.Name = ToolToPlace.Name + (page.Controls.Count + 1);
                control.Location = p;
                page.Controls.Add(control);
                control.InitNew();
                ToolToPlace = null;
                Select(control);
                NotifyModified();
                return;
            }
            ReportControl hit = HitTest(page, p);
            Select(hit != null ? (object)hit : page);
            if (hit != null)
            {
                dragging = true;
                dragStart = e.Location;
                dragLocation = hit.Location;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            PointF p = ToPage(e.Location);
            Unit unit = document != null ? document.MetricUnit : Unit.Pixel;
            SetStatusText(string.Format("{0:0.#}; {1:0.#} {2}", p.X / unit.K, p.Y / unit.K, unit.Name));
            var control = selected as ReportControl;
            if (!dragging || control == null) return;
            control.Location = new PointF(dragLocation.X + (e.X - dragStart.X) / zoom, dragLocation.Y + (e.Y - dragStart.Y) / zoom);
            IsModified = true;
            Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (dragging && selected is ReportControl && ((ReportControl)selected).Location != dragLocation) NotifyModified();
            dragging = false;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Page page = CurrentPage;
            if (page == null) return;
            Graphics g = e.Graphics;
            g.TranslateTransform(AutoScrollPosition.X + PageMargin, AutoScrollPosition.Y + PageMargin);
            g.ScaleTransform(zoom, zoom);
            page.Paint(new PaintArguments(g, new VectorRect(0, 0, 0, 0), true));
            var control = selected as ReportControl;
            if (control != null && !(control is Page))
            {
                PointF origin = control.Location;
                for (IContainerControl p = control.Parent; p is ReportControl && !(p is Page); p = ((ReportControl)p).Parent)
                    origin = new PointF(origin.X + ((ReportControl)p).Location.X, origin.Y + ((ReportControl)p).Location.Y);
                using (var pen = new Pen(Color.Blue, 1 / zoom) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dash })
                    g.DrawRectangle(pen, origin.X, origin.Y, control.Size.Width, control.Size.Height);
            }
        }
    }
}
