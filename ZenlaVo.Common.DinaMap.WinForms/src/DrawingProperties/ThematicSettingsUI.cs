/*
 * Holds a copy of a layer's thematic settings for editing, wrapping each stored condition in a
 * ThematicConditionSettingsUI bound to the same visual layer.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.DocumentModel.Settings;

namespace ZenlaVo.Common.DinaMap.WinForms.DrawingProperties
{
	public class ThematicSettingsUI
	{
		public bool Visible { get; set; }
		public string AttributeName { get; set; }
		public List<ThematicConditionSettingsUI> Conditions { get; set; }

		[Browsable(false)]
		public VisualVectorLayer VisualLayer { get; set; }

		public ThematicSettingsUI()
		{
			Visible = true;
			Conditions = new List<ThematicConditionSettingsUI>();
		}

		public ThematicSettingsUI(ThematicSettings thematicSettings, VisualVectorLayer visualLayer)
		{
			Visible = thematicSettings.Visible;
			AttributeName = thematicSettings.AttributeName;
			VisualLayer = visualLayer;
			// A new list is built, so adding or removing entries here does not change
			// thematicSettings.Conditions; Visible and AttributeName are likewise copied values.
			Conditions = thematicSettings.Conditions.Select(condition => new ThematicConditionSettingsUI(condition, visualLayer)).ToList();
		}

		public override string ToString()
		{
			return string.Empty;
		}
	}
}
