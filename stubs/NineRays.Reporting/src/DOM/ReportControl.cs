// Stand-in for the NineRays report engine's report objects (the engine is not served).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using NineRays.Reporting.Layout;

namespace NineRays.Reporting.DOM
{
    public abstract class ReportComponent
    {
        [Category("Design")]
        public string Name { get; set; }

        public override string ToString()
        {
            return Name + " (" + GetType().Name + ")";
        }
    }

    public interface IContainerControl
    {
        ControlCollection Controls { get; }
    }

    /// <summary>
    /// A control placed on a page. Location and Size are in report pixels (1/96 inch), Location
    /// relative to the page. Rendering a template makes a production copy of each control on the
    /// produced page (Render); painting draws it on a Graphics with its origin at (0, 0).
    /// </summary>
    public class ReportControl : ReportComponent
    {
        private static readonly List<Type> controlTypes = new List<Type> { typeof(Box), typeof(TextBox), typeof(Picture) };

        /// <summary>The control types the designer offers and templates may name.</summary>
        public static IList<Type> ControlTypes
        {
            get { return controlTypes.AsReadOnly(); }
        }

        public static void RegisterControlType(Type type)
        {
            if (!typeof(ReportControl).IsAssignableFrom(type))
                throw new ArgumentException(type + " is not a report control");
            if (!controlTypes.Contains(type))
                controlTypes.Add(type);
        }

        [Category("Layout")]
        public PointF Location { get; set; }

        [Category("Layout")]
        public SizeF Size { get; set; } = new SizeF(100, 50);

        [Browsable(false)]
        public RectangleF Bounds
        {
            get { return new RectangleF(Location, Size); }
        }

        /// <summary>The control's own area, in its coordinates.</summary>
        [Browsable(false)]
        public RectangleF DisplayRectangle
        {
            get { return new RectangleF(PointF.Empty, Size); }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IContainerControl Parent { get; internal set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Page Page
        {
            get
            {
                if (this is Page) return (Page)this;
                IContainerControl p = Parent;
                while (p is ReportControl && !(p is Page)) p = ((ReportControl)p).Parent;
                return p as Page;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual Document Document
        {
            get { return Page?.Document; }
        }

        /// <summary>The engine rendering the template; set only while a template is rendered.</summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ReportEngine Engine { get; internal set; }

        /// <summary>Called when the designer places a new control, to set its defaults.</summary>
        public virtual void InitNew()
        {
        }

        /// <summary>
        /// Adds this control's production copy to Engine.ProductionPage: a new control of the same
        /// type, filled by PopulateProperties. A type that overrides Render makes its own copy, so
        /// for it (and when it calls this base) nothing is added here.
        /// </summary>
        public virtual void Render()
        {
            if (GetType().GetMethod("Render", Type.EmptyTypes).DeclaringType.Assembly != typeof(ReportControl).Assembly) return;
            var production = (ReportControl)Activator.CreateInstance(GetType());
            PopulateProperties(production);
            RenderLocation(production);
            Engine.ProductionPage.Controls.Add(production);
        }

        protected virtual void PopulateProperties(ReportControl production)
        {
            production.Name = Name;
            production.Size = Size;
        }

        /// <summary>Places the production copy where this control is, on the produced page.</summary>
        protected void RenderLocation(ReportControl production)
        {
            production.Location = Engine == null ? Location : new PointF(Location.X + Engine.Offset.X, Location.Y + Engine.Offset.Y);
            production.Size = Size;
        }

        public void Paint(PaintArguments args)
        {
            OnPaint(args);
        }

        protected virtual void OnPaint(PaintArguments args)
        {
        }
    }

    public class ControlCollection : Collection<ReportControl>
    {
        private readonly IContainerControl owner;

        public ControlCollection(IContainerControl owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, ReportControl item)
        {
            item.Parent = owner;
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, ReportControl item)
        {
            this[index].Parent = null;
            item.Parent = owner;
            base.SetItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            this[index].Parent = null;
            base.RemoveItem(index);
        }
    }
}
