/*
 * Adapts a document visualization for the properties window. Name and group name write straight
 * through after trimming. The background colour is read once with DrawingTool.LoadColor in the
 * constructor, kept as a Color field and stored back through DrawingTool.SaveColor.
 */
using System.ComponentModel;
using System.Drawing;
using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.DinaMap.WinForms.DrawingProperties
{
	/// <summary>
	/// Datos de la visualización visualizada en la ventana de propiedades.
	/// </summary>
	[TypeConverter(typeof(PropertySorter))]
    public class VisualizationSettingsUI
	{
		#region Constantes

		private const string CategoryView = "Vista";
		#endregion

		#region Propiedades
		
		[PropertyOrder(11)]
		[LocalizedCategory(CategoryView)]
		[LocalizedDisplayName("Nombre")]
		[LocalizedDescription("Nombre de la vista")]
		public string Name
		{
			get
			{
				return visualization.Name;
			}
			set
			{
				// Trim removes surrounding whitespace and throws on a null value, and GroupName
				// behaves the same way.
				visualization.Name = value.Trim();
			}
		}

		[PropertyOrder(12)]
		[LocalizedCategory(CategoryView)]
		[LocalizedDisplayName("Grupo de vistas")]
		[LocalizedDescription("Nombre del grupo al que pertenece la vista. Las vistas con el mismo grupo están sincronizadas.")]
		public string GroupName
		{
			get
			{
				return visualization.GroupName;
			}
			set
			{
				visualization.GroupName = value.Trim();
			}
		}

		[PropertyOrder(13)]
		[LocalizedCategory(CategoryView)]
		[LocalizedDisplayName("Color de fondo")]
		[LocalizedDescription("Color de fondo para la vista.")]
		public Color BackColor
		{
			get
			{
				return backColor;
			}
			set
			{
				// The getter returns this field, so a change to visualization.BackColor made
				// elsewhere is not seen by this instance.
				backColor = value;
				visualization.BackColor = DrawingTool.SaveColor(value);
			}
		}
        #endregion

        #region Miembros
        private readonly DocumentModel.Visualization visualization;
        private Color backColor;
        #endregion

        #region Constructores
        /// <summary>
        /// Inicializa una nueva instancia de VisualizationSettingsUI
        /// </summary>
        /// <param name="visual">Visualización visual</param>
        public VisualizationSettingsUI(DocumentModel.Visualization visual)
        {
            visualization = visual;
            Color noColor = Color.White;
            // A null visual falls back to White, and White is also the fallback passed to
            // LoadColor. Name and GroupName still read visualization, so they need a non-null one.
            backColor = (visual == null) ? noColor : DrawingTool.LoadColor(visual.BackColor, noColor);
        }
        #endregion        
    }
}
