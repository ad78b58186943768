// Stand-in for the NineRays report engine's containers, pages and document (the engine is not served).
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using NineRays.Basics.Drawing;

namespace NineRays.Reporting.DOM
{
    /// <summary>A box holding other controls, placed relative to it.</summary>
    public class ContainerControl : Box, IContainerControl
    {
        private readonly ControlCollection controls;

        public ContainerControl()
        {
            controls = new ControlCollection(this);
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ControlCollection Controls
        {
            get { return controls; }
        }

        /// <summary>Produces a box for itself, then its children on the same page, moved by its location.</summary>
        public override void Render()
        {
            base.Render();
            PointF offset = Engine.Offset;
            Engine.Offset = new PointF(offset.X + Location.X, offset.Y + Location.Y);
            try
            {
                RenderControls();
            }
            finally
            {
                Engine.Offset = offset;
            }
        }

        internal void RenderControls()
        {
            foreach (ReportControl control in new System.Collections.Generic.List<ReportControl>(controls))
            {
                control.Engine = Engine;
                try
                {
                    control.Render();
                }
                finally
                {
                    control.Engine = null;
                }
            }
        }

        protected override void PaintContent(PaintArguments args)
        {
            foreach (ReportControl control in controls)
            {
                GraphicsState state = args.Graphics.Save();
                args.Graphics.TranslateTransform(control.Location.X, control.Location.Y);
                control.Paint(args);
                args.Graphics.Restore(state);
            }
        }
    }

    /// <summary>A page of a document; new pages are A4 portrait.</summary>
    public class Page : ContainerControl
    {
        internal Document document;

        public Page()
        {
            Size = new SizeF(210 * Unit.Millimeter.K, 297 * Unit.Millimeter.K);
        }

        public override Document Document
        {
            get { return document; }
        }

        /// <summary>White paper under the controls.</summary>
        protected override void OnPaint(PaintArguments args)
        {
            args.Graphics.FillRectangle(Brushes.White, DisplayRectangle);
            base.OnPaint(args);
        }
    }

    public class PageCollection : Collection<Page>
    {
        private readonly Document owner;

        public PageCollection(Document owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, Page item)
        {
            item.document = owner;
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, Page item)
        {
            item.document = owner;
            base.SetItem(index, item);
        }
    }

    /// <summary>A report: a template as designed, or the document produced by rendering one.</summary>
    public class Document : ReportComponent
    {
        private readonly PageCollection pages;

        public Document()
        {
            pages = new PageCollection(this);
        }

        public string Title { get; set; }

        public string Description { get; set; }

        public string CommonScript { get; set; }

        public string ScriptLanguage { get; set; }

        public string StyleSheet { get; set; }

        public bool DoublePass { get; set; }

        /// <summary>The unit the designer shows; report coordinates stay in pixels.</summary>
        public Unit MetricUnit { get; set; } = Unit.Millimeter;

        /// <summary>True for a designed template, false for a rendered document.</summary>
        [Browsable(false)]
        public bool IsTemplate { get; set; } = true;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public PageCollection Pages
        {
            get { return pages; }
        }

        /// <summary>The first control of that name on any page, nested ones included; names are
        /// compared ignoring case. Null when there is none.</summary>
        public ReportControl ControlByName(string name)
        {
            foreach (Page page in pages)
            {
                ReportControl found = ControlByName(page, name);
                if (found != null) return found;
            }
            return null;
        }

        private static ReportControl ControlByName(IContainerControl container, string name)
        {
            foreach (ReportControl control in container.Controls)
            {
                if (string.Equals(control.Name, name, StringComparison.OrdinalIgnoreCase)) return control;
                if (control is IContainerControl)
                {
                    ReportControl found = ControlByName((IContainerControl)control, name);
                    if (found != null) return found;
                }
            }
            return null;
        }
    }
}
