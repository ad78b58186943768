/*
 * Wraps one thematic condition so that a property grid can edit it in place. The operator, value,
 * active flag and label style are all read from and written to the wrapped
 * ThematicConditionSettings object, and the operator is checked against a fixed list before it is
 * stored. Font and colour are kept as Font and Color objects for the grid and written back in the
 * forms returned by SaveFont and SaveColor. A brush is created on demand from the colour and
 * cached. Condition must be set in each constructor before any condition-backed property is read,
 * and ToString gives the short operator-and-value text for the condition.
 */
using System;
using System.Drawing;
using System.Drawing.Design;
using System.Xml.Serialization;
using ZenlaVo.Common.DinaMap.DocumentModel.Settings;
using ZenlaVo.Common.Types;
using System.ComponentModel.Design;
using ZenlaVo.Common.DinaMap.DocumentModel;
using System.ComponentModel;

namespace ZenlaVo.Common.DinaMap.WinForms.DrawingProperties
{
    /// <summary>
    /// Configuración de una condición de la propiedad temática
    /// </summary>
    [TypeConverter(typeof(PropertySorter))]
    public class ThematicConditionSettingsUI : DrawingTool
    {
        /// <summary>
        /// This text is a const so that it can be built into the attribute string below; it is also
        /// appended to the error message when an operator is rejected.
        /// </summary>
        private const string strOperators = "=, <>, <, <=, >, >=";
        /// <summary>
        /// This list also accepts "Contains", which the description and error text leave out.
        /// </summary>
        private static readonly string[] operators = new string[] { "=", "<>", "Contains", "<", "<=", ">", ">=" };

        #region Strings localizables
        /// <summary>
        /// This is a static, writable field, so the static constructor can replace the Spanish text
        /// with a translation.
        /// </summary>
        private static string MSG_InvalidOperator = "Operador no válido. Los operadores válidos son";
        #endregion

        static ThematicConditionSettingsUI()
        {
            // This runs once, before the type is first used, so the message has its translated
            // text before any setter can throw it.
            Helpers.TranslateMessages<ThematicConditionSettingsUI>();
        }

        #region Constantes
        /// <summary>
        /// The numeric prefixes make the grid's alphabetical category order put the condition first
        /// and the text style after it.
        /// </summary>
        const string CategoryCondition = "0. Condición";
        const string CategoryTexts = "4. Estilo de Textos";
        #endregion

        #region Propiedades
        /// <summary>
        /// PropertySorter uses these numbers to order the rows: 12 to 14 for the condition and 401
        /// to 406 for the texts.
        /// </summary>
        [PropertyOrder(12)]
        [LocalizedCategory(CategoryCondition)]
        [LocalizedDisplayName("Operador")]
        [LocalizedDescription("Los operadores válidos son " + strOperators)]
        public String Op
        {
            get
            {
                return Condition.Op;
            }
            set
            {
                // acepta nulo, en cuyo caso la condición no se tendrá en cuenta (como si el campo estuviera vacío).
                if (string.IsNullOrEmpty(value))
                {
                    // Null or empty is stored without any check, which bypasses the operator list.
                    Condition.Op = value;
                    return;
                }

                // Each of the seven accepted operators is compared in turn, and the first match
                // ends the search; ">=" is accepted, but "=>" matches nothing and falls through to
                // the exception.
                foreach (string v in operators)
                {
                    // The comparison ignores case, and the text is stored as typed, so "contains"
                    // is kept in lower case.
                    if (string.Compare(value, v, true) == 0)
                    {
                        Condition.Op = value;
                        return;
                    }
                }

                // The exception reaches the property grid, which shows it to the user and keeps
                // the old value.
                throw new ArgumentException(MSG_InvalidOperator + ": " + strOperators);
            }
        }

        [PropertyOrder(13)]
        [LocalizedCategory(CategoryCondition)]
        [LocalizedDisplayName("Valor")]
        [LocalizedDescription("Valor aplicado a la condición.")]
        public String Value
        {
            get
            {
                return Condition.Value;
            }
            set
            {
                Condition.Value = value;
            }
        }

        [PropertyOrder(14)]
        [LocalizedCategory(CategoryCondition)]
        [LocalizedDisplayName("Activa")]
        [LocalizedDescription("Determina si la condición está activa. Las condiciones inactivas se ignoran.")]
        [TypeConverter(typeof(LocalizedBooleanConverter))]
        public bool Active
        {
            get
            {
                return Condition.Active;
            }
            set
            {
                Condition.Active = value;
            }
        }

        [PropertyOrder(401)]
        [LocalizedCategory(CategoryTexts)]
        [LocalizedDisplayName("Visible")]
        [LocalizedDescription("Determina si los textos son visibles.")]
        [TypeConverter(typeof(LocalizedBooleanConverter))]
        public bool TextVisible
        {
            get
            {
                return Condition.TextSettings.Visible;
            }
            set
            {
                Condition.TextSettings.Visible = value;
            }
        }

        [PropertyOrder(402)]
        [LocalizedCategory(CategoryTexts)]
        [LocalizedDisplayName("Valor")]
        [LocalizedDescription("Determina el valor que se muestra en la etiqueta.\nSi despliega el editor ciérrelo pulsando Ctrl-Intro.")]
        [Editor(typeof(MultilineStringEditor), typeof(UITypeEditor))]
        public string TextLabel
        {
            get
            {
                return Condition.TextSettings.Label;
            }
            set
            {
                Condition.TextSettings.Label = value;
            }
        }

        /// <summary>
        /// This maps to MinRange in the text settings; nothing here checks that it stays at or
        /// below TextMaxArea.
        /// </summary>
        [PropertyOrder(403)]
        [LocalizedCategory(CategoryTexts)]
        [LocalizedDisplayName("Area mínima")]
        [LocalizedDescription("Las etiquetas se visualizarán si la extensión visible está dentro del rango [Area mínima, Area máxima].")]
        public double TextMinArea
        {
            get
            {
                return Condition.TextSettings.MinRange;
            }
            set
            {
                Condition.TextSettings.MinRange = value;
            }
        }

        [PropertyOrder(404)]
        [LocalizedCategory(CategoryTexts)]
        [LocalizedDisplayName("Area máxima")]
        [LocalizedDescription("Las etiquetas se visualizarán si la extensión visible está dentro del rango [Area mínima, Area máxima].")]
        public double TextMaxArea
        {
            get
            {
                return Condition.TextSettings.MaxRange;
            }
            set
            {
                Condition.TextSettings.MaxRange = value;
            }
        }

        [PropertyOrder(405)]
        [LocalizedCategory(CategoryTexts)]
        [LocalizedDisplayName("Fuente")]
        [LocalizedDescription("Indica el tipo de fuente del texto.")]
        public Font TextFont
        {
            get
            {
                return textFont;
            }
            set
            {
                // The getter returns this object as it was set, while the condition keeps only the
                // form returned by SaveFont.
                textFont = value;
                Condition.TextSettings.Font = SaveFont(value);
            }
        }

        [PropertyOrder(406)]
        [LocalizedCategory(CategoryTexts)]
        [LocalizedDisplayName("Color")]
        [LocalizedDescription("Color del texto.")]
        public Color TextColor
        {
            get
            {
                return textColor;
            }
            set
            {
                textColor = value;
                Condition.TextSettings.Color = SaveColor(value);
                // Dropping the cached brush makes the next TextBrush read build a new brush with
                // the new colour.
                if (textBrush != null)
                {
                    textBrush.Dispose();
                    textBrush = null;
                }
            }
        }
        #endregion

        #region Miembros
        /// <summary>
        /// The setter is private, so the wrapper edits the same condition object for its whole
        /// life.
        /// </summary>
        [Browsable(false)]
        public ThematicConditionSettings Condition { get; private set; }

        /// <summary>
        /// This is left null by the parameterless constructor; only the two-argument constructor
        /// sets it.
        /// </summary>
        [Browsable(false)]
        public VisualVectorLayer Layer { get; set; }

        private Font textFont;
        private Color textColor;
        private Brush textBrush;

        [Browsable(false)]
        public Brush TextBrush
        {
            get
            {
                // The brush is built on first read and then reused. Its owner is this class, which
                // disposes it on a colour change and in Dispose, so callers should not dispose it.
                if (textBrush == null)
                {
                    textBrush = new SolidBrush(textColor);
                }

                return textBrush;
            }
        }
        #endregion

        public override void Dispose()
        {
            // Only the cached brush is released here; the font object is not disposed.
            base.Dispose();
            if (textBrush != null)
            {
                textBrush.Dispose();
                textBrush = null;
            }
        }

        #region Constructores
        /// <summary>
        /// Inicializa una nueva instancia de ThematicConditionSettingsUI
        /// </summary>
        public ThematicConditionSettingsUI()
        {
            // The condition takes the base tool's line, fill and symbol settings objects, so style
            // edits through the base apply to it.
            Condition = new ThematicConditionSettings()
            {
                Op = string.Empty,
                Value = string.Empty,
                LineSettings = LineSettings,
                FillSettings = FillSettings,
                SymbolSettings = SymbolSettings
            };
            // This runs after Condition exists, so the font and colour fields come from the new
            // condition's own text settings.
            LoadTextFontColor(Condition);
            // New conditions start active.
            Active = true;
        }
        
        /// <summary>
        /// Inicializa una nueva instancia de ThematicConditionSettingsUI
        /// </summary>
        /// <param name="vlayer">Capa a la que pertenece la condición</param>
        public ThematicConditionSettingsUI(ThematicConditionSettings condition, VisualVectorLayer vlayer)
            : base(condition.LineSettings, condition.FillSettings, condition.SymbolSettings)
        {
            // The base constructor has already taken this condition's line, fill and symbol
            // objects, so edits to those styles reach the condition directly.
            Condition = condition;
            Layer = vlayer;
            // Unlike the parameterless constructor, this one leaves Active alone, so the loaded
            // condition keeps its stored flag.
            LoadTextFontColor(Condition);
        }

        /// <summary>
        /// Converts the stored text font and colour, with black as the fallback colour.
        /// </summary>
        private void LoadTextFontColor(ThematicConditionSettings condition)
        {
            // The stored font text is converted back into a Font object for the grid.
            this.textFont = LoadFont(condition.TextSettings.Font);
            // If the stored colour cannot be read, black is used. The fallback is not written back
            // to the condition until TextColor is set.
            this.textColor = LoadColor(condition.TextSettings.Color, Color.Black);
        }
        #endregion

        /// <summary>
        /// Representación como cadena
        /// </summary>
        /// <returns>Cadena</returns>
        public override string ToString()
        {
            // An empty value shows as "?", for example "> ?".
            string v = Value;
            // Null and empty values are treated the same, so a condition with Op "<=" and no value
            // shows as "<= ?".
            if (string.IsNullOrEmpty(v))
                v = "?";
            // A null Op gives a leading space, for example " 5".
            return Op + " " + v;
        }
    }
}
