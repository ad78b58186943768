/*
 * Presents a visual group's name and visibility in a property grid, reading and writing straight
 * through to a settings object.
 */
using System.ComponentModel;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.DocumentModel.Settings;
using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.DinaMap.WinForms.DrawingProperties
{
	[TypeConverter(typeof(PropertySorter))]
	public class VisualGroupSettingsUI
	{
		private const string CategoryGroup = "Grupo";

		private readonly VisualGroupSettings settings;

		public VisualGroupSettingsUI()
		{
			// Without a group, edits land in a new detached VisualGroupSettings.
			settings = new VisualGroupSettings();
		}

		public VisualGroupSettingsUI(VisualGroup visualGroup)
		{
			// This shares the group's Settings object, so each change is visible to the group at
			// once.
			settings = visualGroup.Settings;
		}

		[PropertyOrder(11)]
		[LocalizedCategory(CategoryGroup)]
		[LocalizedDisplayName("Nombre")]
		[LocalizedDescription("Nombre del grupo")]
		public string Name
		{
			get { return settings.Name; }
			// Surrounding whitespace is trimmed before the name is stored.
			set { settings.Name = value.Trim(); }
		}

		[PropertyOrder(12)]
		[LocalizedCategory(CategoryGroup)]
		[LocalizedDisplayName("Visible")]
		[LocalizedDescription("Determina si las capas del grupo son visibles")]
		[TypeConverter(typeof(LocalizedBooleanConverter))]
		public bool Visible
		{
			get { return settings.Visible; }
			set { settings.Visible = value; }
		}
	}
}
