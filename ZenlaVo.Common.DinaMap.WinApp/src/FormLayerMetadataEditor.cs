namespace ZenlaVo.Common.DinaMap.WinApp
{
	using System.Drawing;
	using System.Linq;
	using System.Reflection;
	using System.Windows.Forms;
	using ZenlaVo.Common.Types;
	using ZenlaVo.Common.Types.Geometry;
	using ZenlaVo.Common.Types.Providers;

	/// <summary>
	/// Edits a copy of a layer's metadata (names, geometry type, coordinate system, attributes...)
	/// in a property grid; the original stays as it was.
	/// </summary>
	public class FormLayerMetadataEditor : Form, ILayerMetadataEditor
	{
		private static string MSG_Title = "Configuración de la capa";

		static FormLayerMetadataEditor()
		{
			Helpers.TranslateMessages<FormLayerMetadataEditor>();
		}

		private readonly PropertyGrid propertyGrid = new PropertyGrid { Dock = DockStyle.Fill };

		public FormLayerMetadataEditor()
		{
			Controls.Add(propertyGrid);
			Controls.Add(OkCancelPanel.Create(this));
			Text = MSG_Title;
			ClientSize = new Size(420, 480);
			StartPosition = FormStartPosition.CenterParent;
		}

		/// <summary>
		/// The edited copy, or null when cancelled.
		/// </summary>
		public LayerMetadata Edit(LayerMetadata originalMetadata)
		{
			var metadata = Copy(originalMetadata);
			if (metadata.AttributeInfos != null)
				metadata.AttributeInfos = metadata.AttributeInfos.Select(Copy).ToArray();
			propertyGrid.SelectedObject = metadata;
			return ShowDialog() == DialogResult.OK ? metadata : null;
		}

		/// <summary>
		/// A new object with the settable properties of the given one.
		/// </summary>
		private static T Copy<T>(T source) where T : new()
		{
			var copy = new T();
			foreach (PropertyInfo property in typeof(T).GetProperties())
				if (property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0)
					property.SetValue(copy, property.GetValue(source, null), null);
			return copy;
		}
	}
}
