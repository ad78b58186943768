/*
 * Presents read-only facts about a visual table in the properties window: the provider name, the
 * provider URL and the table name. Each getter reads through the VisualTable held since
 * construction, so every read reflects that table's current state.
 */
using System.ComponentModel;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.DinaMap.WinForms.DrawingProperties
{
	/// <summary>
	/// Datos de la tabla visualizada en la ventana de propiedades.
	/// </summary>
	[TypeConverter(typeof(PropertySorter))]
    public class VisualTableSettingsUI
	{
		#region Constantes

		private const string CategoryTable = "Tabla";
		#endregion

		#region Propiedades
		
		[PropertyOrder(11)]
		[LocalizedCategory(CategoryTable)]
		[LocalizedDisplayName("Proveedor de datos")]
		[LocalizedDescription("Nombre del proveedor de datos vectoriales que suministra la capa")]
		public string Provider { get { return visualTable.Provider.Name; } }

		[PropertyOrder(12)]
		[LocalizedCategory(CategoryTable)]
		[LocalizedDisplayName("URL")]
		[LocalizedDescription("URL del proveedor de datos vectoriales")]
		public string URL
		{
			get
			{
				System.Uri uri = visualTable.Provider.Url;
				// This follows the same mapping as the layer classes. No URL gives an empty
				// string, a file URI gives its local path, and any other URI gives its full text.
				if (uri == null)
					return string.Empty;
				if (uri.IsFile)
					return uri.LocalPath;
				return uri.ToString();
			}
		}

		[PropertyOrder(13)]
		[LocalizedCategory(CategoryTable)]
		[LocalizedDisplayName("Tabla")]
		[LocalizedDescription("Nombre de la tabla")]
        public string LayerName { get { return visualTable.Name; } }
        #endregion

        #region Miembros
        /// <summary>
        /// Set once by the constructor and not checked for null, so every getter needs a non-null
        /// table with a provider.
        /// </summary>
        private readonly VisualTable visualTable;
        #endregion

        #region Constructores

        /// <summary>
        /// Inicializa una nueva instancia de VisualTableSettingsUI
        /// </summary>
        /// <param name="visual">Capa visual</param>
        public VisualTableSettingsUI(VisualTable visual)
        {
            visualTable = visual;
        }
        #endregion
    }
}
