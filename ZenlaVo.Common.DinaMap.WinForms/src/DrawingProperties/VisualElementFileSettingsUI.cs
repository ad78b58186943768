/*
 * Presents read-only facts about a visual element file in the properties window: the provider
 * name, the provider URL, the vector layer name, the visible layer name and the file path. Each
 * getter reads from the VisualElementFile given to the constructor at the moment it is called, so
 * the window shows current values rather than a snapshot. There are no setters, so nothing edited
 * in the window flows back.
 */
using System.ComponentModel;

using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.DinaMap.WinForms.DrawingProperties
{
	/// <summary>
	/// Datos de la capa visualizada en la ventana de propiedades.
	/// </summary>
	[TypeConverter(typeof(PropertySorter))]
    public class VisualElementFileSettingsUI
	{
		#region Constantes

		private const string CategoryLayer = "Capa";
		#endregion

		#region Propiedades
		
		[PropertyOrder(11)]
		[LocalizedCategory(CategoryLayer)]
		[LocalizedDisplayName("Proveedor de datos")]
		[LocalizedDescription("Nombre del proveedor de datos vectoriales que suministra la capa")]
		public string Provider { get { return visualFile.VisualLayer.Layer.Provider.Name; } }

		[PropertyOrder(12)]
		[LocalizedCategory(CategoryLayer)]
		[LocalizedDisplayName("URL")]
		[LocalizedDescription("URL del proveedor de datos vectoriales")]
		public string URL
		{
			get
			{
				System.Uri uri = visualFile.VisualLayer.Layer.Provider.Url;
				// The URL maps to text in three ways. A missing URL gives an empty string, and a
				// file URI gives its local path in operating-system form rather than the
				// file-scheme text. Any other URI gives its full string.
				if (uri == null)
					return string.Empty;
				if (uri.IsFile)
					return uri.LocalPath;
				return uri.ToString();
			}
		}

		[PropertyOrder(13)]
		[LocalizedCategory(CategoryLayer)]
		[LocalizedDisplayName("Capa")]
		[LocalizedDescription("Nombre de la capa vectorial")]
		public string LayerName { get { return visualFile.VisualLayer.LayerName; } }

		[PropertyOrder(14)]
		[LocalizedCategory(CategoryLayer)]
		[LocalizedDisplayName("Nombre")]
		[LocalizedDescription("Nombre visible de la capa")]
        public string Name { get { return visualFile.VisualLayer.Name; } }

        [PropertyOrder(15)]
        [LocalizedCategory(CategoryLayer)]
        [LocalizedDisplayName("Archivo")]
        [LocalizedDescription("Ruta del archivo")]
        public string FileName { get { return visualFile.Name; } }
        #endregion

        #region Miembros
        private readonly VisualElementFile visualFile;
        #endregion

        #region Constructores

        /// <summary>
        /// Inicializa una nueva instancia de VisualElementFileSettingsUI
        /// </summary>
        /// <param name="visual">Capa visual</param>
        public VisualElementFileSettingsUI(VisualElementFile visual)
        {
            visualFile = visual;
        }
        #endregion

    }
}
