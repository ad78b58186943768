/*
 * Provides a report text box that shows a map scale, tied by name to a canvas picked in the
 * designer. New instances start with the text "<scale>". Text and TextFormat are hidden from the
 * property grid and cannot be bound. On render, the control builds a fresh Scale for the
 * production page. It copies the base properties and the canvas name onto it, positions it, and
 * adds it to the page.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using NineRays.Basics;
using NineRays.Basics.Text;
using NineRays.Reporting.DOM;
using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.ReportSharpShooter
{
    /// <summary>
    ///   Skala für die Karte. Die Schreibweise ist immer &lt;scale&gt;
    /// </summary>
    [ToolboxBitmap(typeof(Scale))]
    public class Scale : TextBox
    {
        /// <summary>
        /// Name of the canvas this scale refers to. It stays empty until one is picked, which
        /// matches the DefaultValue.
        /// </summary>
        private string canvas = "";

        public override void InitNew()
        {
            base.InitNew();
            Text = "<scale>";
        }

        /// <summary>
        /// The designer edits this through SelectCanvasEditor, which lists the names of canvases
        /// found in the document.
        /// </summary>
        [LocalizedCategory("GIS")]
        [DefaultValue("")]
        [Browsable(true)]
        [ReportBindable(false)]
        [Stored(StoredModes.POR)]
        [Editor(typeof (SelectCanvasEditor), typeof (UITypeEditor))]
        public string Canvas
        {
            get { return canvas; }
            set { canvas = value; }
        }

        [Browsable(false)]
        [ReportBindable(false)]
        [Stored(StoredModes.POR)]
        public new string Text
        {
            get { return base.Text; }
            set { base.Text = value; }
        }

        [Browsable(false)]
        [ReportBindable(false)]
        [Stored(StoredModes.POR)]
        public new TextFormat TextFormat
        {
            get { return base.TextFormat; }
        }

        public override void Render()
        {
            var production = new Scale();
            PopulateProperties(production);
            RenderLocation(production);
            Engine.ProductionPage.Controls.Add(production);
        }

        protected override void PopulateProperties(ReportControl production)
        {
            // Base settings are copied first. The cast below expects a Scale, which is what Render
            // passes in.
            base.PopulateProperties(production);
            (production as Scale).Canvas = canvas;
        }
    }
}
