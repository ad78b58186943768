namespace ZenlaVo.Common.DinaMap.WinApp
{
	using System.Windows.Forms;
	using WeifenLuo.WinFormsUI.Docking;
	using ZenlaVo.Common.DinaMap.CommandSupport;
	using ZenlaVo.Common.DinaMap.DocumentModel;
	using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;
	using ZenlaVo.Common.DinaMap.Preferences;
	using ZenlaVo.Common.Types;
	using ZenlaVo.Common.WinControls;

	/// <summary>
	/// Docked window with the project's preferences in a property grid.
	/// </summary>
	public class FormDockedShowProjectProperties : DockedForm, IProjectPreferencesEditor
	{
		private static string MSG_Title = "Propiedades del proyecto";

		static FormDockedShowProjectProperties()
		{
			Helpers.TranslateMessages<FormDockedShowProjectProperties>();
		}

		private readonly PropertyGrid propertyGrid = new PropertyGrid { Dock = DockStyle.Fill, ToolbarVisible = false };

		public FormDockedShowProjectProperties(ICommandManager commandManager, Document document)
		{
			PersistString = "ProjectProperties";
			Text = TabText = MSG_Title;
			ShowHint = DockState.DockRight;
			// Closing only hides it, so the commands keep the same window.
			HideOnClose = true;
			Controls.Add(propertyGrid);
			// The commands that show it are enabled again once it is hidden.
			VisibleChanged += delegate { commandManager.OnUserDataChanged(this); };
			// A new or opened project brings preferences of its own.
			document.DocumentCreated += delegate { Edit(document.ProjectPreferences); };
			document.DocumentLoaded += delegate { Edit(document.ProjectPreferences); };
		}

		public void ShowEditor()
		{
			Show();
		}

		public void HideEditor()
		{
			Hide();
		}

		public void Edit(ProjectPreferences projectPreferences)
		{
			propertyGrid.SelectedObject = projectPreferences;
		}
	}
}
