/*
 * Bridges a property grid and three persisted settings objects describing how map features are
 * drawn: lines, area fills and point symbols. Each browsable property either reads and writes its
 * LineSettings, FillSettings or SymbolSettings member directly, or keeps a typed copy in a field
 * and writes a text or byte form into the settings. That text or byte form comes from the static
 * LoadColor/SaveColor, LoadEnum, LoadFont/SaveFont and LoadImage/SaveImage helpers. One protected
 * constructor fills defaults for a new tool, and the other rebuilds the typed fields from stored
 * settings. GDI+ pens and brushes are produced on demand from the current values, and Dispose
 * releases the ones it holds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.IO;
using System.Reflection;
using System.Drawing.Imaging;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.DinaMap.DocumentModel.Settings;

namespace ZenlaVo.Common.DinaMap.WinForms.DrawingProperties
{
    /// <summary>
    /// The PropertyOrderAttribute numbers below step by hundreds per category (101.., 201..,
    /// 301..), keeping line, fill and symbol properties in separate ranges for the PropertySorter
    /// converter.
    /// </summary>
    [TypeConverter(typeof(PropertySorter))]
    public class DrawingTool : IDisposable
    {
        /// <summary>
        /// Static and not readonly, so it can be reassigned at run time; LoadFont puts it in front
        /// of the rejected text in its exception message.
        /// </summary>
        private static string MSG_InvalidFont = "Font inválido";

        /// <summary>
        /// The numeric prefixes make the property grid's alphabetical category sort show lines,
        /// fills and symbols in that order.
        /// </summary>
        private const string CategoryLine = "1. Estilo de Líneas";
        private const string CategoryFill = "2. Estilo de Relleno";
        private const string CategorySymbol = "3. Estilo de Símbolos";

        /// <summary>
        /// Runs once before the first instance or static member is used. This guarantees that
        /// namedColors, usefulColors and random exist before any constructor calls
        /// GetRandomUsefulColor or LoadColor consults namedColors.
        /// </summary>
        static DrawingTool()
        {
            Helpers.TranslateMessages<DrawingTool>();
            InitializeColors();
            // The seed is only the current millisecond, a value from 0 to 999.
            random = new Random(DateTime.Now.Millisecond);
        }

        /// <summary>
        /// The persisted model objects that the properties below write through to. They must exist
        /// before any property setter runs, which is why both constructors assign them first.
        /// </summary>
        protected LineSettings LineSettings { get; private set; }
        protected FillSettings FillSettings { get; private set; }
        protected SymbolSettings SymbolSettings { get; private set; }

        #region Properties
        
        #region Line Appearance

        [PropertyOrderAttribute(101)]
        [LocalizedCategory(CategoryLine)]
        [LocalizedDisplayName("Visible")]
        [LocalizedDescription("Determina si se deben dibujar las líneas.")]
        [TypeConverter(typeof(LocalizedBooleanConverter))]
        public bool LineVisible
        {
            // No cached copy: the value lives only in LineSettings, so reads always reflect what
            // is stored.
            get { return LineSettings.Visible; }
            set { LineSettings.Visible = value; }
        }

        [PropertyOrderAttribute(102)]
        [LocalizedCategory(CategoryLine)]
        [LocalizedDisplayName("Color de línea")]
        [LocalizedDescription("Color de las líneas.")]
        public Color LineColor
        {
            get { return lineColor; }
            set
            {
                lineColor = value;
                // The typed Color is kept for drawing, while the settings receive the SaveColor
                // text that LoadColor parses back in the second constructor.
                LineSettings.Color = SaveColor(value);
            }
        }
        private Color lineColor;

        [PropertyOrderAttribute(103)]
        [LocalizedCategory(CategoryLine)]
        [LocalizedDisplayName("Color de fondo")]
        [LocalizedDescription("Color de fondo de las líneas.")]
        public Color LineBackColor
        {
            get { return lineBackColor; }
            set
            {
                lineBackColor = value;
                LineSettings.BackColor = SaveColor(value);
            }
        }
        private Color lineBackColor;

        [PropertyOrderAttribute(104)]
        [LocalizedCategory(CategoryLine)]
        [LocalizedDisplayName("Anchura de línea")]
        [LocalizedDescription("Grosor de las líneas.")]
        public int LineWidth
        {
            get { return LineSettings.Width; }
            set { LineSettings.Width = value; }
        }

        [PropertyOrderAttribute(105)]
        [LocalizedCategory(CategoryLine)]
        [LocalizedDisplayName("Estilo")]
        [LocalizedDescription("Estilo de línea (contínua, trazos, ...).")]
        public DashStyle LineStyle
        {
            get { return lineStyle; }
            set
            {
                lineStyle = value;
                // Stored as the enum member name, for example "Dash", which is the form LoadEnum
                // reads back with Enum.Parse.
                LineSettings.Style = value.ToString();
            }
        }
        private DashStyle lineStyle;

        [PropertyOrderAttribute(106)]
        [LocalizedCategory(CategoryLine)]
        [LocalizedDisplayName("Alineación")]
        [LocalizedDescription("Indica por donde va dibujada una línea con grosor respecto a la línea teórica (izquierda, derecha, etc..).")]
        public PenAlignment LineAlignment
        {
            get { return lineAlignment; }
            set
            {
                lineAlignment = value;
                LineSettings.Alignment = value.ToString();
            }
        }
        private PenAlignment lineAlignment;

        [PropertyOrderAttribute(107)]
        [LocalizedCategory(CategoryLine)]
        [LocalizedDisplayName("Patrón de trazos")]
        [LocalizedDescription("Esta opción solo se utilizará para estilo Custom\nPermite definir las longitudes de los trazos.")]
        public float[] LineDashPattern
        {
            // Replaces any zero or negative length among the first four entries with 1 before
            // returning, so only positive lengths are handed out; for example {0, 2, -1, 3}
            // becomes {1, 2, 1, 3}. The array is changed in place, not copied.
            get
            {
                for (int i = 0; i < 4; i++)
                {
                    if (dashPattern[i] <= 0)
                    {
                        dashPattern[i] = 1;
                    }
                }
                return dashPattern;
            }
            set
            {
                // Applies the same clamp to the incoming array, which is then kept as the stored
                // pattern itself, so later edits to the caller's array show up here too.
                for (int i = 0; i < 4; i++)
                {
                    if (value[i] <= 0)
                    {
                        value[i] = 1;
                    }
                }
                dashPattern = value;
            }
        }
        private float[] dashPattern;

        /// <summary>
        /// Hidden from the grid but still read when LinePen is built; both constructors set
        /// LineJoin to Bevel, while MiterLimit stays at the float default of 0 unless assigned.
        /// </summary>
        [Browsable(false)]
        public LineJoin LineJoin { get; set; }

        [Browsable(false)]
        public float MiterLimit { get; set; }

        #endregion

        #region Fill Appearance

        [PropertyOrderAttribute(201)]
        [LocalizedCategory(CategoryFill)]
        [LocalizedDisplayName("Visible")]
        [LocalizedDescription("Determina si se debe pintar el interior de las áreas cerradas.")]
        [TypeConverter(typeof(LocalizedBooleanConverter))]
        public bool FillVisible
        {
            get { return FillSettings.Visible; }
            set { FillSettings.Visible = value; }
        }

        [PropertyOrderAttribute(202)]
        [LocalizedCategory(CategoryFill)]
        [LocalizedDisplayName("Estilo de relleno")]
        [LocalizedDescription("Estilo de relleno para pintar el interior: con un color sólido, con una trama o con una textura (una imagen).")]
        public BrushStyle FillStyle
        {
            get { return FillSettings.Style; }
            // FillBrush switches on this value to choose one of the three brush helpers.
            set { FillSettings.Style = value; }
        }

        /// <summary>
        /// All three brush helpers are handed the same FillSettings instance that this tool writes
        /// to.
        /// </summary>
        [PropertyOrderAttribute(203)]
        [LocalizedCategory(CategoryFill)]
        [LocalizedDisplayName("Estilo Sólido")]
        [LocalizedDescription("Parámetros del estilo de relleno Sólido.")]
        public SolidBrushFillSettingsUI SolidBrush { get; private set; }

        [PropertyOrderAttribute(204)]
        [LocalizedCategory(CategoryFill)]
        [LocalizedDisplayName("Estilo Rallado")]
        [LocalizedDescription("Parámetros del estilo de relleno Rallado.")]
        public HatchBrushFillSettingsUI HatchBrush { get; private set; }

        [PropertyOrderAttribute(205)]
        [LocalizedCategory(CategoryFill)]
        [LocalizedDisplayName("Estilo Textura")]
        [LocalizedDescription("Parámetros del estilo de relleno con textura (imagen).")]
        public TextureBrushFillSettingsUI TextureBrush { get; private set; }

        #endregion

        #region Symbol Appearance

        [PropertyOrderAttribute(301)]
        [LocalizedCategory(CategorySymbol)]
        [LocalizedDisplayName("Visible")]
        [LocalizedDescription("Determina si los símbolos son visibles.")]
        [TypeConverter(typeof(LocalizedBooleanConverter))]
        public bool SymbolVisible
        {
            get { return SymbolSettings.Visible; }
            set { SymbolSettings.Visible = value; }
        }

        [PropertyOrderAttribute(302)]
        [LocalizedCategory(CategorySymbol)]
        [LocalizedDisplayName("Imagen")]
        [LocalizedDescription("Imagen (bmp, jpg, ico, etc.) que representa el símbolo.")]
        public Image SymbolImage
        {
            get { return symbolImage; }
            set
            {
                symbolImage = value;
                // Encodes the image as PNG bytes at assignment, so SymbolSettings.Image holds the
                // image as it was at that moment.
                SymbolSettings.Image = SaveImage(value);
            }
        }
        private Image symbolImage;

        [PropertyOrderAttribute(303)]
        [LocalizedCategory(CategorySymbol)]
        [LocalizedDisplayName("Unidad de medida")]
        [LocalizedDescription("Puntos: depende del DPI del dispositivo\nTerreno: depende de la escala de visualización.")]
        public UnitMode SymbolUnitMode
        {
            get { return symbolUnitMode; }
            set
            {
                symbolUnitMode = value;
                // Stored by name; the second constructor falls back to UnitMode.Puntos when the
                // stored text is null or empty.
                SymbolSettings.UnitMode = value.ToString();
            }
        }
        private UnitMode symbolUnitMode;

        [PropertyOrderAttribute(304)]
        [LocalizedCategory(CategorySymbol)]
        [LocalizedDisplayName("Tamaño")]
        [LocalizedDescription("Tamaño del símbolo en el tipo de unidad definido.")]
        public Size SymbolSize
        {
            get { return symbolSize; }
            set
            {
                symbolSize = value;
                // Width and height are stored separately; a stored 0x0 size is read back by the
                // second constructor as 8x8.
                SymbolSettings.Width = value.Width;
                SymbolSettings.Height = value.Height;
            }
        }
        private Size symbolSize;

        /// <summary>
        /// The Marks properties are hidden from the grid and, unlike the others, are not written to
        /// any settings object here.
        /// </summary>
        [Browsable(false)]
        public bool MarksVisible { get; set; }

        [Browsable(false)]
        public bool MarksNumberingVisible { get; set; }

        [Browsable(false)]
        public Color MarksLineColor { get; set; }

        [Browsable(false)]
        public Color MarksFillColor { get; set; }

        #endregion

        #endregion // Propiedades

        #region Constructors

        /// <summary>
        /// Builds a tool with default appearance. Assigning through the setters writes each default
        /// into the new settings objects as well, while dashPattern, LineJoin and the Marks
        /// properties live only in this instance.
        /// </summary>
        protected DrawingTool()
        {
            LineSettings = new LineSettings();
            FillSettings = new FillSettings();
            SymbolSettings = new SymbolSettings();

            //
            // Line Properties
            //
            LineVisible = true;
            // Each random color comes from usefulColors, so it is Black or a named color whose
            // grayscale value is at most 160.
            LineColor = GetRandomUsefulColor();
            LineBackColor = Color.Transparent;
            LineWidth = 1;
            LineStyle = DashStyle.Solid;
            LineAlignment = PenAlignment.Left;
            LineJoin = LineJoin.Bevel;
            dashPattern = new float[4] { 1, 1, 1, 1 };

            //
            // Fill Properties
            //
            FillStyle = BrushStyle.Sólido;
            // Only the solid brush gets a random color; the hatch and texture helpers are created
            // with no further values.
            SolidBrush = new SolidBrushFillSettingsUI(FillSettings) { Color = GetRandomUsefulColor() };
            HatchBrush = new HatchBrushFillSettingsUI(FillSettings);
            TextureBrush = new TextureBrushFillSettingsUI(FillSettings);

            //
            // Symbol Properties
            //
            SymbolSize = new Size(8, 8);
            // Uses the 8x8 size set just above, so the default symbol is an 8 by 8 pixel bitmap.
            SymbolImage = new Bitmap(SymbolSize.Width, SymbolSize.Height);
            SymbolUnitMode = UnitMode.Puntos;
            // Paints the default symbol: a black filled circle with a yellow outline spanning the
            // whole bitmap.
            using (Graphics g = Graphics.FromImage(SymbolImage))
            {
                g.FillEllipse(Brushes.Black, 0, 0, SymbolImage.Width, SymbolImage.Height);
                g.DrawEllipse(Pens.Yellow, 0, 0, SymbolImage.Width, SymbolImage.Height);
            }
        }

        /// <summary>
        /// Rebuilds a tool around existing settings objects, which it keeps and continues to write
        /// to. Colors go through their setters, so the stored text is rewritten in SaveColor form,
        /// whereas enums and the symbol fields are assigned to the backing fields and leave their
        /// stored text unchanged. LoadEnum throws when stored text is not a member name of the
        /// target enum.
        /// </summary>
        protected DrawingTool(LineSettings lineSettings, FillSettings fillSettings, SymbolSettings symbolSettings)
        {
            LineSettings = lineSettings;
            FillSettings = fillSettings;
            SymbolSettings = symbolSettings;

            //
            // Line Properties
            //
            LineColor = LoadColor(lineSettings.Color, GetRandomUsefulColor());
            LineBackColor = LoadColor(lineSettings.BackColor, Color.Transparent);
            lineStyle = LoadEnum(lineSettings.Style, DashStyle.Solid);
            lineAlignment = LoadEnum(lineSettings.Alignment, PenAlignment.Left);
            LineJoin = LineJoin.Bevel;
            dashPattern = new float[4] { 1, 1, 1, 1 };

            //
            // Fill Properties
            //
            SolidBrush = new SolidBrushFillSettingsUI(fillSettings);
            HatchBrush = new HatchBrushFillSettingsUI(fillSettings);
            TextureBrush = new TextureBrushFillSettingsUI(fillSettings);

            //
            // Symbol Properties
            //
            symbolUnitMode = LoadEnum(symbolSettings.UnitMode, UnitMode.Puntos);
            // Size.IsEmpty is true only when both width and height are 0, so only a fully missing
            // size falls back to 8x8.
            Size size = new Size(symbolSettings.Width, symbolSettings.Height);
            symbolSize = !size.IsEmpty ? size : new Size(8, 8);
			// With no stored bytes the default circle symbol is drawn, but it is not written back
			// to SymbolSettings.
			if(symbolSettings.Image == null)
			{
	            symbolImage = new Bitmap(symbolSize.Width, symbolSize.Height);
	            using (Graphics g = Graphics.FromImage(symbolImage))
	            {
	                g.FillEllipse(Brushes.Black, 0, 0, symbolImage.Width, symbolImage.Height);
	                g.DrawEllipse(Pens.Yellow, 0, 0, symbolImage.Width, symbolImage.Height);
	            }
			}
			else
			{
            	// The null default is never returned here, because the bytes were just checked to
            	// be non-null.
            	symbolImage = LoadImage(symbolSettings.Image, null);
			}
        }

        #endregion

        #region Auxiliary Shared Members

        /// <summary>
        /// Accepts three text forms: "#" followed by hex digits, "alpha:red:green:blue" in decimal,
        /// or a color name. Null or empty text returns defaultValue.
        /// </summary>
        public static Color LoadColor(string scolor, Color defaultValue)
		{
            if (string.IsNullOrEmpty(scolor))
            {
                return defaultValue;
            }
            if (scolor.StartsWith("#"))
            {
                // Non-hex text makes int.Parse throw rather than fall back to defaultValue.
                int color = int.Parse(scolor.Substring(1), System.Globalization.NumberStyles.HexNumber);
                // Fewer than eight digits means no alpha was given, so the color is made opaque:
                // "#FF0000" parses to 0x00FF0000 and becomes 0xFFFF0000.
                if (scolor.Length < 9)
                {
                    color = unchecked((int)0xFF000000 | color);
                }
                Color knownColor;
                // Returns the named Color with that ARGB value when the table has one, so
                // "#FF0000" yields Color.Red rather than an unnamed red, and SaveColor later
                // writes it as "Red".
                if (namedColors.TryGetValue(color, out knownColor))
                {
                    return knownColor;
                }
                else
                {
                    return Color.FromArgb(color);
                }
            }
            // For "255:0:128:0" this yields an opaque color with green 128. Any other piece count
            // or a non-integer piece falls through to the name lookup, and numbers outside 0 to
            // 255 make FromArgb throw.
            if (scolor.IndexOf(':') != -1)
            {
                string[] pieces = scolor.Split(':');
                int alpha, red, green, blue;
                if (pieces.Length == 4 && int.TryParse(pieces[0], out alpha) && int.TryParse(pieces[1], out red) &&
                    int.TryParse(pieces[2], out green) && int.TryParse(pieces[3], out blue))
                {
                    return Color.FromArgb(alpha, red, green, blue);
                }
            }
            return Color.FromName(scolor);
        }

        /// <summary>
        /// Formats the ARGB value as hex after a "#". With excludeAlpha the top byte is cleared, so
        /// Color.Red gives "#FF0000"; without it the value is negative for any alpha of 128 or more
        /// and prints all eight digits, for example "#FFFF0000".
        /// </summary>
        public static string SaveColorAsHex(Color color, bool excludeAlpha) 
		{
            int c = color.ToArgb();
            if (excludeAlpha)
            {
                c = c & 0x00FFFFFF;
            }
            return string.Format("#{0:X6}", c);
        }

        /// <summary>
        /// Named colors are stored by name; any other color is stored as "#" plus Color.Name, which
        /// for an unnamed color is its ARGB value in hex, the form the "#" branch of LoadColor
        /// reads.
        /// </summary>
        public static string SaveColor(Color color)
        {
            if (color.IsNamedColor)
            {
                return color.Name;
            }
            return "#" + color.Name;
        }

        /// <summary>
        /// Draws an index in [0, Count) from the shared Random; usefulColors is never empty because
        /// it starts with Black.
        /// </summary>
        public static Color GetRandomUsefulColor()
        {
            return usefulColors[random.Next(0, usefulColors.Count)];
        }

        /// <summary>
        /// Uses case-sensitive Enum.Parse on a member name: null or empty text gives defaultValue,
        /// and unknown text throws ArgumentException.
        /// </summary>
        public static T LoadEnum<T>(string s, T defaultValue)
        {
            return !string.IsNullOrEmpty(s) ? (T)Enum.Parse(typeof(T), s) : defaultValue;
        }

        /// <summary>
        /// Reads the "name;size" or "name;size;styles" text that SaveFont writes, so "Arial;10;bi"
        /// gives 10-point bold italic Arial. Style letters other than b, i, s and u are ignored,
        /// and null or empty text gives 8-point Arial.
        /// </summary>
        protected static Font LoadFont(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return new Font("Arial", 8);
            }
            string[] pieces = s.Split(';');
            if (pieces.Length != 2 && pieces.Length != 3)
            {
                throw new ArgumentException(MSG_InvalidFont + ": " + s);
            }
            FontStyle style = FontStyle.Regular;
            string name = pieces[0];
            // Parsed with the current culture, as SaveFont formats SizeInPoints with it too; a
            // malformed size throws FormatException.
            float size = float.Parse(pieces[1]);
            if (pieces.Length == 3)
            {
                string styles = pieces[2];
                for (int i = 0; i < styles.Length; i++)
                {
                    switch (styles[i])
                    {
                        case 'b': style = style | FontStyle.Bold; break;
                        case 'i': style = style | FontStyle.Italic; break;
                        case 's': style = style | FontStyle.Strikeout; break;
                        case 'u': style = style | FontStyle.Underline; break;
                    }
                }
            }
            return new Font(name, size, style);
        }

        /// <summary>
        /// Produces the text LoadFont reads: 9-point bold underlined Tahoma gives "Tahoma;9;bu",
        /// and a regular font omits the third part. The size is written in points even if the font
        /// was created in another unit.
        /// </summary>
        public static string SaveFont(Font font)
        {
            string s = font.Name + ";" + font.SizeInPoints;
            string styles = string.Empty;

            if (font.Bold)
            {
                styles += "b";
            }
            if (font.Italic)
            {
                styles += "i";
            }
            if (font.Strikeout)
            {
                styles += "s";
            }
            if (font.Underline)
            {
                styles += "u";
            }
            if (styles != string.Empty)
            {
                s += ";" + styles;
            }
            return s;
        }

        /// <summary>
        /// Decodes image bytes: null gives defaultValue, and bytes that are not a readable image
        /// make the Bitmap constructor throw.
        /// </summary>
        public static Image LoadImage(byte[] data, Image defaultValue)
        {
            if (data == null)
            {
                return defaultValue;
            }
            using (MemoryStream ms = new MemoryStream(data))
            {
                // The outer Bitmap copies the decoded image, so the result no longer depends on
                // the MemoryStream that closes when the using block ends.
                return new Bitmap(new Bitmap(ms));
            }
        }

        /// <summary>
        /// Encodes as PNG whatever the source format; null gives null, which LoadImage maps back to
        /// its default.
        /// </summary>
        public static byte[] SaveImage(Image image)
        {
            if (image == null)
            {
                return null;
            }
            using (MemoryStream ms = new MemoryStream())
            {
                image.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Fills namedColors and usefulColors from the public Color-typed properties of Color,
        /// keeping only colors whose weighted grayscale (0.299 R + 0.587 G + 0.114 B) is at most
        /// 160. For example Gray (128,128,128) is kept, while Silver (192) and White (255) are
        /// dropped, and Transparent, whose RGB is white, is dropped too.
        /// </summary>
        private static void InitializeColors()
        {
            Type colorType = typeof(Color);
            const int FilterColor = 160;
            PropertyInfo[] colorProperties = colorType.GetProperties();
            namedColors = new SortedList<int, Color>();
            usefulColors = new List<Color>() { Color.Black };
            foreach (var color in colorProperties)
            {
                color.ToString();
                if (color.PropertyType == colorType)
                {
                    Color cColor = Color.FromName(color.Name);
                    //passed any color judged too light
                    //http://www.codeproject.com/KB/GDI-plus/CsTranspTutorial2.aspx
                    int grayscale = (int)((cColor.R * 0.299) + (cColor.G * 0.587) + (cColor.B * 0.114));
                    if (grayscale <= FilterColor)
                    {
                        int argb = cColor.ToArgb();
                        // When names share an ARGB value, such as Fuchsia and Magenta, only the
                        // first one found enters namedColors, so LoadColor maps that value to a
                        // single name.
                        if (!namedColors.ContainsKey(argb))
                        {
                            namedColors.Add(argb, cColor);
                        }
                        // Unlike namedColors, usefulColors keeps every color that passes the
                        // filter, duplicates included.
                        usefulColors.Add(cColor);
                    }
                }
            }
        }

        private static SortedList<int, Color> namedColors;
        private static List<Color> usefulColors;
        private static readonly Random random;

        #endregion

        #region Generate External Objects

        #region Line

        [Browsable(false)]
        public Pen LinePen
        {
            get
            {
                // Created on first use from the current line properties and then cached; later
                // changes to those properties do not reach the cached pen, which is released only
                // by Dispose.
                if (linePen == null)
                {
                    linePen = new Pen(LineColor, LineWidth)
                    {
                        Alignment = LineAlignment,
                        DashStyle = LineStyle,
                        LineJoin = LineJoin,
                        StartCap = LineCap.Round,
                        EndCap = LineCap.Round,
                        MiterLimit = MiterLimit
                    };
                    // The stored dash pattern applies only to the Custom style; the other styles
                    // use the built-in GDI+ dashes.
                    if (LineStyle == DashStyle.Custom)
                    {
                        linePen.DashPattern = dashPattern;
                    }
                }
                return linePen;
            }
        }
        private Pen linePen;

        [Browsable(false)]
        public Pen LineBackColorPen
        {
            get
            {
                // Returns no pen for a transparent or empty background color, so callers must
                // handle null.
                if (LineBackColor == Color.Transparent || LineBackColor == Color.Empty)
                {
                    return null;
                }
                if (lineBackPen == null)
                {
                    // Two units wider than LinePen (width 3 for a 1-wide line), with the same
                    // round caps.
                    lineBackPen = new Pen(LineBackColor, LineWidth + 2) { StartCap = LineCap.Round, EndCap = LineCap.Round };
                }
                return lineBackPen;
            }
        }
        private Pen lineBackPen;

        #endregion

        #region Fill

        [Browsable(false)]
        public Brush FillBrush
        {
            get
            {
                // Any style other than Tramado or Textura, including Sólido, uses the solid brush.
                switch (FillStyle)
                {
                    case BrushStyle.Tramado:
                        return HatchBrush.Brush;

                    case BrushStyle.Textura:
                        return TextureBrush.Brush;

                    default:
                        return SolidBrush.Brush;
                }
            }
        }

        private Brush lineBrush;

        #endregion

        #endregion


        #region IDisposable Members

        /// <summary>
        /// Virtual so subclasses can release more. Each field is nulled after disposal so a second
        /// call skips it, and because the brush helpers are null afterwards, FillBrush cannot be
        /// used after Dispose.
        /// </summary>
        public virtual void Dispose()
        {
            if (linePen != null)
            {
                linePen.Dispose();
                linePen = null;
            }
            if (lineBrush != null)
            {
                lineBrush.Dispose();
                lineBrush = null;
            }
            if (SolidBrush != null)
            {
                SolidBrush.Dispose();
                SolidBrush = null;
            }
            if (HatchBrush != null)
            {
                HatchBrush.Dispose();
                HatchBrush = null;
            }
            if (TextureBrush != null)
            {
                TextureBrush.Dispose();
                TextureBrush = null;
            }
        }

        #endregion
    }
}
