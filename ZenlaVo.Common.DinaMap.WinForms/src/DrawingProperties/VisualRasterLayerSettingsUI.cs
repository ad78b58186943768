/*
 * Presents a raster layer in a property grid. Provider and layer names are captured once at
 * construction, and the URL is read live from the layer's provider. The remaining properties write
 * straight through to the shared VisualRasterLayerSettings, and Opacity and Quality clamp their
 * input before storing it.
 */
using System;
using System.ComponentModel;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.DocumentModel.Settings;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Providers;

namespace ZenlaVo.Common.DinaMap.WinForms.DrawingProperties
{
	[TypeConverter(typeof(PropertySorter))]
	public class VisualRasterLayerSettingsUI
	{
		static VisualRasterLayerSettingsUI()
		{
			// This runs once before the type is first used, after the static initializer has set
			// MSG_LayerNotLoaded.
			Helpers.TranslateMessages<VisualRasterLayerSettingsUI>();
		}

		private static string MSG_LayerNotLoaded = "Capa no cargada";

		private const string CategoryLayer = "Capa";

		protected VisualRasterLayerSettings Settings { get; private set; }

		public VisualRasterLayerSettingsUI()
		{
			Settings = new VisualRasterLayerSettings();
			Provider = string.Empty;
			LayerName = string.Empty;
		}

		public VisualRasterLayerSettingsUI(VisualRasterLayer visualLayer)
		{
			Settings = visualLayer.Settings;
			// When the layer is not loaded, both read-only fields show the not-loaded message
			// instead of names. These are snapshots, so loading the layer later does not update
			// them.
			Provider = null == visualLayer.Layer ? MSG_LayerNotLoaded : visualLayer.Layer.Provider.Name;
			LayerName = null == visualLayer.Layer ? MSG_LayerNotLoaded : visualLayer.Layer.LayerName;
		}

		
		[PropertyOrder(11)]
		[LocalizedCategory(CategoryLayer)]
		[LocalizedDisplayName("Proveedor de datos")]
		[LocalizedDescription("Nombre del proveedor de datos raster que suministra la capa")]
		public string Provider { get; private set; }

		[PropertyOrder(12)]
		[LocalizedCategory(CategoryLayer)]
		[LocalizedDisplayName("URL")]
		[LocalizedDescription("URL del proveedor de datos raster")]
		public string URL
		{
			get
			{
				// The URL is re-evaluated on each read through the settings' VisualLayer, giving
				// an empty string when there is no layer or no URL.
				var layer = Settings.VisualLayer.Layer;
				if (null == layer) return string.Empty;
				var url = layer.Provider.Url;
				if (null == url) return string.Empty;
				return url.IsFile ? url.LocalPath : url.ToString();
			}		
		}

		[PropertyOrder(13)]
		[LocalizedCategory(CategoryLayer)]
		[LocalizedDisplayName("Capa")]
		[LocalizedDescription("Nombre de la capa vectorial")]
		public string LayerName { get; private set; }

		[PropertyOrder(14)]
		[LocalizedCategory(CategoryLayer)]
		[LocalizedDisplayName("Nombre")]
		[LocalizedDescription("Nombre de la capa")]
		public string Name
		{
			get { return Settings.Name; }
			// The name is trimmed before it is stored.
			set { Settings.Name = value.Trim(); }
		}

		[PropertyOrder(15)]
		[LocalizedCategory(CategoryLayer)]
		[LocalizedDisplayName("Visible")]
		[LocalizedDescription("Determina si la capa es visible")]
		[TypeConverter(typeof(LocalizedBooleanConverter))]
		public bool LayerVisible
		{
			get { return Settings.Visible; }
			set { Settings.Visible = value; }
		}

		[PropertyOrder(16)]
		[LocalizedCategory(CategoryLayer)]
		[LocalizedDisplayName("Rango mínimo (ha)")]
		[LocalizedDescription("Rango mínimo de visualización: la capa será visible si la extensión visible está dentro del rango [Rango mínimo, Rango máximo]")]
		public double MinRange
		{
			// Both range limits are stored unchanged, unlike Opacity and Quality, which clamp
			// their input.
			get { return Settings.MinRange; }
			set { Settings.MinRange = value; }
		}

		[PropertyOrder(17)]
		[LocalizedCategory(CategoryLayer)]
		[LocalizedDisplayName("Rango máximo (ha)")]
		[LocalizedDescription("Rango máximo de visualización: la capa será visible si la extensión visible está dentro del rango [Rango mínimo, Rango máximo]")]
		public double MaxRange
		{
			get { return Settings.MaxRange; }
			set { Settings.MaxRange = value; }
		}

		[PropertyOrder(18)]
		[LocalizedCategory(CategoryLayer)]
		[LocalizedDisplayName("Grado de opacidad")]
		[LocalizedDescription("Indica el grado de opacidad de la capa: 0 es transparente y 100 opaco")]
		public int Opacity
		{
			get { return Settings.Opacity; }
			set
			{
				// The value is clamped to 0–100 first, and the comparison skips the write when
				// nothing changes.
				value = value > 100 ? 100 : value < 0 ? 0 : value;
				if (Settings.Opacity != value)
				{
					Settings.Opacity = value;
				}
			}
		}

		[PropertyOrder(19)]
		[LocalizedCategory(CategoryLayer)]
		[LocalizedDisplayName("Calidad")]
		[LocalizedDescription("Calidad de la imagen entre 10 y 100%")]
		public int Quality
		{
			get { return Settings.Quality; }
			set
			{
				// Quality has a floor of 10 rather than 0: 5 stores 10, and 150 stores 100.
				value = value > 100 ? 100 : value < 10 ? 10 : value;
				if (Settings.Quality != value)
				{
					Settings.Quality = value;
				}
			}
		}
	}
}
