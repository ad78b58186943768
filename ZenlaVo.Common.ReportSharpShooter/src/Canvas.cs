/*
 * A report picture control that carries GIS drawing settings: margin, a view configuration file, a
 * scale range, a datum and coordinate-grid options. It hides the inherited picture appearance
 * properties from the property grid and from binding. In template documents OnPaint draws a
 * translucent placeholder and, once a grid font is set, sample axis captions outside the control's
 * bounds. Render puts a separate populated Canvas on the engine's production page. Line and
 * HighlightedLine describe grid strokes, and LineConverter turns them to and from
 * semicolon-separated text of the form "width;color" or "width;color;backColor".
 */
using System;
using System.Collections.Generic;
using NineRays.Reporting.DOM;
using System.Drawing;
using NineRays.Basics.Drawing;
using System.ComponentModel;
using System.Windows.Forms.Design;
using ZenlaVo.Common.Types;
using System.Windows.Forms;

namespace ZenlaVo.Common.ReportSharpShooter
{
    [ToolboxBitmap(typeof(Canvas))]
    public class Canvas : Picture
    {
        /// <summary>
        /// Path of the .dmcfg drawing configuration. UpdateRelativePaths rewrites it relative to a
        /// given base path.
        /// </summary>
        private string viewConfig = "";

        /// <summary>
        /// Margin, ScaleMin and ScaleStep ignore negative values in their setters, so these fields
        /// never go below zero.
        /// </summary>
        private int margin = 0;

        private double scaleMin = 0;

        private double scaleStep = 0;

        private Point gridMaxDiv = new Point(0, 0);

        /// <summary>
        /// Starts as a zero-width black stroke with a transparent back colour.
        /// </summary>
        private HighlightedLine gridLine = new HighlightedLine(0, Color.Black, Color.Transparent);

        private Datum datum;

        /// <summary>
        /// Null until set. OnPaint draws the axis captions only when this font is present.
        /// </summary>
        private Font gridFont;

        private bool gridShowLonLat = false;

        /// <summary>
        /// Each newly created canvas gets a solid black border of width 2.
        /// </summary>
        public override void InitNew()
        {
            Border = new Border(new BorderLine(LineStyle.Solid, Color.Black, 2));
        }

        /// <summary>
        /// Fill, Image, ImageAlign and SizeMode are redeclared with new only to hide them from the
        /// property grid and from binding. Each one still reads and writes the base value.
        /// </summary>
        [Browsable(false)]
        [ReportBindable(false)]
        public new FillPattern Fill
        {
            get
            {
                return base.Fill;
            }
            set
            {
                base.Fill = value;
            }
        }

        [Browsable(false)]
        [ReportBindable(false)]
        public new Image Image
        {
            get
            {
                return base.Image;
            }
            set
            {
                base.Image = value;
            }
        }

        [Browsable(false)]
        [ReportBindable(false)]
        public new ContentAlignment ImageAlign
        {
            get
            {
                return base.ImageAlign;
            }
            set
            {
                base.ImageAlign = value;
            }
        }

        [Browsable(false)]
        [ReportBindable(false)]
        public new PictureSizeMode SizeMode
        {
            get
            {
                return base.SizeMode;
            }
            set
            {
                base.SizeMode = value;
            }
        }

        /// <summary>
        /// A fresh Canvas receives this control's properties and position and is then added to the
        /// production page. The template instance itself is never added.
        /// </summary>
        public override void Render()
        {
            Canvas canvas = new Canvas();
            this.PopulateProperties(canvas);
            this.RenderLocation(canvas);
            base.Engine.ProductionPage.Controls.Add(canvas);
        }

        [LocalizedCategory("GIS")]
        [LocalizedDescription("Separación mínima de la geometría representativa y el borde en mm")]
        [Browsable(true)]
        [DefaultValue(0)]
        [Stored(StoredModes.Never)]
        public int Margin
        {
            get
            {
                return margin;
            }
            set
            {
                // A negative value is dropped without an error, so setting -5 keeps the previous
                // margin.
                if (value >= 0)
                {
                    margin = value;
                }
            }
        }

        [LocalizedCategory("GIS")]
        [LocalizedDescription("Configuración de dibujado (*.dmcfg)")]
        [Browsable(true)]
        [DefaultValue(null)]
        [Stored(StoredModes.Never)]
        [Editor(typeof(MovieFileNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string ViewConfig
        {
            get
            {
                return viewConfig;
            }
            set
            {
                // Not checked, so null or an empty string is accepted and later passed to
                // Helpers.RelativePath as is.
                viewConfig = value;
            }
        }

        [LocalizedCategory("GIS")]
        [LocalizedDescription("Escala mínima")]
        [Browsable(true)]
        [DefaultValue(0)]
        [Stored(StoredModes.Never)]
        public double ScaleMin
        {
            get
            {
                return scaleMin;
            }
            set
            {
                if (value >= 0)
                {
                    scaleMin = value;
                }
            }
        }

        [LocalizedCategory("GIS")]
        [LocalizedDescription("Incrementos de escala")]
        [Browsable(true)]
        [DefaultValue(0)]
        [Stored(StoredModes.Never)]
        public double ScaleStep
        {
            get
            {
                return scaleStep;
            }
            set
            {
                if (value >= 0)
                {
                    scaleStep = value;
                }
            }
        }

        [Category("GIS")]
        [ReportBindable(false)]
        [Stored(StoredModes.Never)]
        public Datum Datum
        {
            get
            {
                return datum;
            }
            set
            {
                datum = value;
            }
        }

        [Category("GIS Coordinates Grid")]
        [Description("Número máximo de coordenadas que aparecerán en la malla")]
        [DefaultValue(0)]
        [Browsable(true)]
        [Stored(StoredModes.Never)]
        [ReportBindable(false)]
        public Point GridMaxDiv
        {
            get
            {
                return gridMaxDiv;
            }
            set
            {
                gridMaxDiv = value;
            }
        }

        [Category("GIS Coordinates Grid")]
        [Stored(StoredModes.Never)]
        [ReportBindable(false)]
        public HighlightedLine GridLine
        {
            get
            {
                return gridLine;
            }
            set
            {
                gridLine = value;
            }
        }

        [Category("GIS Coordinates Grid")]
        [Stored(StoredModes.Never)]
        [ReportBindable(false)]
        public Font GridFont
        {
            get
            {
                return gridFont;
            }
            set
            {
                gridFont = value;
            }
        }

        [Category("GIS Coordinates Grid")]
        [Stored(StoredModes.Never)]
        [ReportBindable(false)]
        public bool GridShowLonLat
        {
            get
            {
                return gridShowLonLat;
            }
            set
            {
                gridShowLonLat = value;
            }
        }

        protected override void OnPaint(PaintArguments args)
        {
            base.OnPaint(args);

            // The placeholder fill and captions appear only while the document is a template.
            // Otherwise nothing is drawn beyond the base painting.
            if (Page.Document.IsTemplate)
            {
                args.Graphics.FillRectangle(GetDesignerFillBrush(), 0, 0, Size.Width, Size.Height);
                if (gridFont != null)
                {
                    // Horizontal captions are centred on the width. For example, a width of 200
                    // and a text width of 80 give x = 100 - 40 = 60. The top copy ends 15 units
                    // above the control and the bottom copy starts 15 units below it.
                    string text = "Coordinates  X";
                    SizeF size = args.Graphics.MeasureString(text, gridFont);
                    args.Graphics.DrawString(text, gridFont, Brushes.Black, Size.Width / 2 - size.Width / 2, -size.Height - 15);
                    args.Graphics.DrawString(text, gridFont, Brushes.Black, Size.Width / 2 - size.Width / 2, Size.Height + 15);
                    text = "Coordinates Y";
                    size = args.Graphics.MeasureString(text, gridFont);
                    // With vertical text the measured width runs along Y. So size.Width centres
                    // the caption on the height, while size.Height offsets it 15 units left of the
                    // control and, in the next call, 15 units right of it.
                    args.Graphics.DrawString(text, gridFont, Brushes.Black, -size.Height - 15, Size.Height / 2 - size.Width / 2, new System.Drawing.StringFormat(StringFormatFlags.DirectionVertical));
                    args.Graphics.DrawString(text, gridFont, Brushes.Black, Size.Width + 15, Size.Height / 2 - size.Width / 2, new System.Drawing.StringFormat(StringFormatFlags.DirectionVertical));
                }
            }
        }

        /// <summary>
        /// Sienna at alpha 50 out of 255. A subclass can override this to change the placeholder
        /// colour.
        /// </summary>
        protected virtual Brush GetDesignerFillBrush()
        {
            return new SolidBrush(Color.FromArgb(50, Color.Sienna));
        }

        public void UpdateRelativePaths(string absolutePath)
        {
            // Replaces the stored path with the result of Helpers.RelativePath, using absolutePath
            // as the first argument.
            viewConfig = Helpers.RelativePath(absolutePath, viewConfig);
        }

        /// <summary>
        /// The ViewConfig property's Editor attribute uses this editor, so the open dialog lists
        /// only *.dmcfg files.
        /// </summary>
        internal class MovieFileNameEditor : FileNameEditor
        {
            protected override void InitializeDialog(OpenFileDialog openFileDialog)
            {
                base.InitializeDialog(openFileDialog);
                openFileDialog.Filter = "(*.dmcfg)|*.dmcfg";
            }
        }
    }

    /// <summary>
    /// A stroke given by width and colour, with no back colour.
    /// </summary>
    [TypeConverter(typeof(LineConverter))]
    public class Line
    {
        public Line(float width, Color color)
        {
            Width = width;
            Color = color;
        }

        public Color Color { get; set; }

        public float Width { get; set; }

        /// <summary>
        /// Lets a Line be used where a HighlightedLine is expected, with a transparent back colour.
        /// </summary>
        public static implicit operator HighlightedLine(Line line)
        {
            return new HighlightedLine(line.Width, line.Color, Color.Transparent);
        }

        /// <summary>
        /// A width of 0 means no line, and the result is null, so callers must check before
        /// drawing.
        /// </summary>
        public Pen CreatePen()
        {
            if (Width == 0)
            {
                return null;
            }
            else
            {
                return new Pen(Color, Width);
            }
        }

    }

    /// <summary>
    /// Not derived from Line. It is a separate type that adds a back colour.
    /// </summary>
    [TypeConverter(typeof(LineConverter))]
    public class HighlightedLine
    {
        public HighlightedLine(float width, Color color, Color backColor)
        {
            Width = width;
            Color = color;
            BackColor = backColor;
        }

        public Color Color { get; set; }

        public float Width { get; set; }

        public Color BackColor { get; set; }
    }

    public class LineConverter : NineRays.Basics.Utils.UniTypeConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                return true;
            }
            return base.CanConvertTo(context, destinationType);
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }
            return base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// The kind of object depends only on the BackColor entry: if it is missing or null a Line
        /// is built, otherwise a HighlightedLine. Width must be a boxed float and Color a boxed
        /// Color, or the casts throw.
        /// </summary>
        public override object CreateInstance(ITypeDescriptorContext context, System.Collections.IDictionary propertyValues)
        {
            if (propertyValues["BackColor"] == null)
            {
                return new Line((float)propertyValues["Width"], (Color)propertyValues["Color"]);
            }
            else
            {
                return new HighlightedLine((float)propertyValues["Width"], (Color)propertyValues["Color"], (Color)propertyValues["BackColor"]);
            }
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (value is HighlightedLine && destinationType == typeof(string))
            {
                HighlightedLine pivot = (HighlightedLine)value;
                TypeConverter colorConverter = TypeDescriptor.GetConverter(typeof(Color));

                // Width is written with the caller's culture, and colours with invariant names.
                // For example, width 1.5 in the invariant culture with Black and Transparent gives
                // "1.5;Black;Transparent". A comma decimal separator does not clash with the ';'
                // separator.
                return pivot.Width.ToString(culture) + ";" +
                    colorConverter.ConvertToInvariantString(pivot.Color) + ";" +
                    colorConverter.ConvertToInvariantString(pivot.BackColor);
            }
            else if (value is Line && destinationType == typeof(string))
            {
                Line pivot = (Line)value;
                TypeConverter colorConverter = TypeDescriptor.GetConverter(typeof(Color));

                return pivot.Width.ToString(culture) + ";" +
                    colorConverter.ConvertToInvariantString(pivot.Color);
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            if (value is string)
            {
                // Split always returns at least one element, so the Length != 0 test below always
                // passes.
                string[] dim = ((string)value).Split(new char[] { ';' });
                float width = 0;
                Color color = Color.Black;
                Color backColor = Color.Transparent;

                if (dim.Length != 0)
                {
                    // The "0" prefix lets an empty first part parse as 0. A value of "2.5" becomes
                    // "02.5", which gives 2.5.
                    width = (float)Convert.ToDouble("0" + dim[0], culture);
                }

                TypeConverter colorConverter = TypeDescriptor.GetConverter(typeof(Color));

                // Parts that are absent keep the defaults of black for the colour and transparent
                // for the back colour.
                if (dim.Length > 1)
                {
                    color = (Color)colorConverter.ConvertFromInvariantString(dim[1]);
                }

                if (dim.Length > 2)
                {
                    backColor = (Color)colorConverter.ConvertFromInvariantString(dim[2]);
                }

                // The result type depends only on how many parts there are. "2;Red" gives a Line,
                // while "2;Red;White" gives a HighlightedLine.
                if (dim.Length > 2)
                {
                    return new HighlightedLine(width, color, backColor);
                }
                else
                {
                    return new Line(width, color);
                }
            }

            // Values that are not strings go to the base converter.
            return base.ConvertFrom(context, culture, value);
        }
    }
}
