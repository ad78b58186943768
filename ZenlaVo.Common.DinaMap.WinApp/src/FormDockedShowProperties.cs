namespace ZenlaVo.Common.DinaMap.WinApp
{
	using System;
	using System.Windows.Forms;
	using WeifenLuo.WinFormsUI.Docking;
	using ZenlaVo.Common.DinaMap.CommandSupport;
	using ZenlaVo.Common.DinaMap.DocumentModel;
	using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;
	using ZenlaVo.Common.DinaMap.WinForms.DrawingProperties;
	using ZenlaVo.Common.Types;
	using ZenlaVo.Common.Types.Interfaces.Viewers;
	using ZenlaVo.Common.WinControls;

	/// <summary>
	/// Docked window with the drawing properties of the selected view, group, layer or table; the
	/// views are drawn again after each change.
	/// </summary>
	public class FormDockedShowProperties : DockedForm, IVisualElementEditor
	{
		private static string MSG_Title = "Propiedades";

		static FormDockedShowProperties()
		{
			Helpers.TranslateMessages<FormDockedShowProperties>();
		}

		private readonly PropertyGrid propertyGrid = new PropertyGrid { Dock = DockStyle.Fill };

		public FormDockedShowProperties(ICommandManager commandManager, IViewerCollection viewerCollection)
		{
			PersistString = "Properties";
			Text = TabText = MSG_Title;
			ShowHint = DockState.DockRight;
			HideOnClose = true;
			Controls.Add(propertyGrid);
			propertyGrid.PropertyValueChanged += delegate { viewerCollection.Refresh(true); };
			VisibleChanged += delegate { commandManager.OnUserDataChanged(this); };
		}

		public void ShowEditor()
		{
			Show();
		}

		public void HideEditor()
		{
			Hide();
		}

		/// <summary>
		/// The legend calls from worker threads too: the grid changes on the main window's thread.
		/// </summary>
		public void Edit(VisualElement element)
		{
			if (FormMain.Instance != null && FormMain.Instance.MainForm.InvokeRequired)
			{
				FormMain.Instance.MainForm.BeginInvoke((Action<VisualElement>)Edit, element);
				return;
			}
			UnloadElement();
			propertyGrid.SelectedObject = CreateSettingsUI(element);
		}

		/// <summary>
		/// The editing object of each kind of element; none for other kinds.
		/// </summary>
		private static object CreateSettingsUI(VisualElement element)
		{
			if (element is Visualization)
				return new VisualizationSettingsUI((Visualization)element);
			if (element is VisualVectorLayer)
				return new VisualVectorLayerSettingsUI((VisualVectorLayer)element);
			if (element is VisualRasterLayer)
				return new VisualRasterLayerSettingsUI((VisualRasterLayer)element);
			if (element is VisualTable)
				return new VisualTableSettingsUI((VisualTable)element);
			if (element is VisualElementFile)
				return new VisualElementFileSettingsUI((VisualElementFile)element);
			if (element is VisualGroup)
				return new VisualGroupSettingsUI((VisualGroup)element);
			return null;
		}

		public void UnloadElement()
		{
			var settingsUI = propertyGrid.SelectedObject as IDisposable;
			propertyGrid.SelectedObject = null;
			if (settingsUI != null)
				settingsUI.Dispose();
		}
	}
}
