namespace ZenlaVo.Common.DinaMap.WinApp
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.IO;
	using System.Windows.Forms;
	using WeifenLuo.WinFormsUI.Docking;
	using ZenlaVo.Common.DinaMap.CommandSupport;
	using ZenlaVo.Common.DinaMap.DocumentModel;
	using ZenlaVo.Common.DinaMap.DocumentModel.EventArguments;
	using ZenlaVo.Common.DinaMap.DocumentModel.Settings;
	using ZenlaVo.Common.DinaMap.GuiConfiguration;
	using ZenlaVo.Common.DinaMap.Interfaces;
	using ZenlaVo.Common.DinaMap.LayerReaders;
	using ZenlaVo.Common.DinaMap.WinForms.CommandSupport;
	using ZenlaVo.Common.DinaMap.WinForms.Viewer;
	using ZenlaVo.Common.Types;
	using ZenlaVo.Common.Types.Geometry;
	using ZenlaVo.Common.Types.Interfaces;
	using ZenlaVo.Common.Types.Interfaces.Viewers;
	using ZenlaVo.Common.WinControls;

	/// <summary>
	/// MDI main window: the views are its MDI children, the docked windows go to its DockPanel, and
	/// its menus and toolbars come from the Gui file beside the exe (or the preferences' GuiFile),
	/// each item bound to its command through the command manager.
	/// </summary>
	public class FormMain : Form, IFormMain
	{
		public const string GuiFileName = "Gui.xml";

		private static string MSG_Cancel = "Cancelar";

		static FormMain()
		{
			Helpers.TranslateMessages<FormMain>();
		}

		/// <summary>
		/// The one main window, set when it is built; null until then and from non-winforms code.
		/// </summary>
		public static IFormMain Instance { get; private set; }

		private readonly IDependencyResolver resolver;
		private readonly IDependencyContainer container;
		private readonly Document document;
		private readonly IFramework framework;
		private readonly CommandManagerUI commandManager;
		private readonly ILayerReaderManager layerReaderManager;
		private readonly IViewerCollection viewerCollection;
		private readonly IApp app;
		private readonly Dictionary<Visualization, FormView> views = new Dictionary<Visualization, FormView>();
		// The states of the views a project load shows, applied once the document is loaded.
		private readonly Dictionary<FormView, FormWindowState> savedStates = new Dictionary<FormView, FormWindowState>();
		private readonly Gui gui;
		private readonly string guiFolder;

		private readonly MenuStrip menuStrip = new MenuStrip();
		private readonly List<ToolStrip> toolbars = new List<ToolStrip>();
		private readonly StatusStripInfo statusStrip = new StatusStripInfo();
		private readonly ToolStripStatusLabel labelBusy = new ToolStripStatusLabel { Visible = false };
		private readonly ToolStripProgressBar progressBusy = new ToolStripProgressBar { Style = ProgressBarStyle.Marquee, Visible = false };
		private readonly ToolStripButton buttonCancel = new ToolStripButton { Visible = false, DisplayStyle = ToolStripItemDisplayStyle.Image };
		// The views are the form's own MDI children, which the window layouts arrange.
		private readonly DockPanel dockPanel = new DockPanel { Dock = DockStyle.Fill, DocumentStyle = DocumentStyle.SystemMdi };

		public FormMain(IDependencyResolver resolver, IDependencyContainer container, Document document, IFramework framework,
			ICommandManager commandManager, ILayerReaderManager layerReaderManager, IViewerCollection viewerCollection, IApp app, ILogger logger)
		{
			this.resolver = resolver;
			this.container = container;
			this.document = document;
			this.framework = framework;
			this.commandManager = (CommandManagerUI)commandManager;
			this.layerReaderManager = layerReaderManager;
			this.viewerCollection = viewerCollection;
			this.app = app;
			Instance = this;

			IsMdiContainer = true;
			Size = new Size(1024, 768);
			Text = app.Title;
			dockPanel.Theme = new DockPanelTheme();
			DockedForm.DefaultDockPanel = dockPanel;
			buttonCancel.Image = Properties.Resources.cancel;
			buttonCancel.ToolTipText = MSG_Cancel;
			buttonCancel.Click += delegate { NotificationCancelled(this, EventArgs.Empty); };
			statusStrip.Items.AddRange(new ToolStripItem[] { labelBusy, progressBusy, buttonCancel });
			statusStrip.Initialize(framework);
			if (app.Icon is Icon)
				Icon = (Icon)app.Icon;

			guiFolder = AppDomain.CurrentDomain.BaseDirectory;
			string guiFile = framework.PreferencesManager.Preferences.Advanced.GuiFile;
			gui = Gui.Deserialize(Path.Combine(guiFolder, string.IsNullOrEmpty(guiFile) ? GuiFileName : guiFile));
			BuildMenusAndToolbars();
			// Docked controls added later stand outside those added before: the menu on top, then
			// the toolbars in the file's order, the dock panel filling the rest.
			Controls.Add(dockPanel);
			for (int i = toolbars.Count - 1; i >= 0; i--)
				Controls.Add(toolbars[i]);
			Controls.Add(menuStrip);
			Controls.Add(statusStrip);
			MainMenuStrip = menuStrip;
			// The dock panel lays the views' area (MdiClient) out in its document rectangle; in
			// front of the panel, the views show there between the docked windows.
			// The focus the views hand to their parent goes on to the active view, as Windows' MDI
			// area does: the wheel reaches the focused control and panning needs the view focused.
			foreach (Control control in Controls)
				if (control is MdiClient)
				{
					control.BringToFront();
					control.GotFocus += delegate { if (ActiveMdiChild != null) ActiveMdiChild.Focus(); };
				}
			// The panel's auto-hide strip spans the whole panel and is cut to its edges by a window
			// region, which Mono's X11 windows ignore: behind the docked windows they show.
			foreach (Control control in dockPanel.Controls)
				if (control is AutoHideStripBase)
					control.SendToBack();
			Helpers.Translate(menuStrip);
			foreach (ToolStrip toolbar in toolbars)
				Helpers.Translate(toolbar);

			document.VisualizationAdded += document_VisualizationAdded;
			document.VisualizationRemoved += document_VisualizationRemoved;
			document.VisualizationNameChanged += document_VisualizationNameChanged;
			// A view opened from a file takes its name with its settings.
			document.VisualizationLoadedSettings += document_VisualizationNameChanged;
			// Mono maximizes a view shown while another is maximized and drops its bounds when it is
			// restored: the loaded views are all shown with their saved bounds first, and their saved
			// states applied here, the maximized view selected. A loaded view gets its layers after its
			// viewer's first refresh, and the viewers skip layer changes while loading: the views read
			// their layers for their final sizes here, and a view with no saved extent takes its layers' one.
			document.DocumentLoaded += delegate
			{
				foreach (var pair in views)
					if (savedStates.ContainsKey(pair.Value))
					{
						// Mono maximizes a view window only while it is the active one.
						if (savedStates[pair.Value] == FormWindowState.Maximized)
							pair.Value.Activate();
						pair.Value.WindowState = savedStates[pair.Value];
					}
				savedStates.Clear();
				foreach (var pair in views)
				{
					if (pair.Value.WindowState == FormWindowState.Maximized)
						document.SelectedVisualization = pair.Key;
					// The viewer takes its window's final size (it sees a new size only once idle).
					if (pair.Value.WindowState != FormWindowState.Minimized)
						pair.Key.Trf.ViewerBox = new IntBox(0, 0, pair.Value.ClientSize.Width, pair.Value.ClientSize.Height);
				}
				viewerCollection.Refresh(true);
			};
			// The selected view follows the active view window, also when the MDI area activates another
			// one in place of a closed view.
			MdiChildActivate += delegate
			{
				foreach (var pair in views)
					if (pair.Value == ActiveMdiChild)
						document.SelectedVisualization = pair.Key;
			};
			document.SelectedVisualizationChanged += document_SelectedVisualizationChanged;
			document.ProjectFileNameChanged += delegate { Text = string.IsNullOrEmpty(document.ProjectFileName) ? app.Title : app.Title + " - " + document.ProjectFileName; };

			// The messages window stands docked from the start: entries logged from other threads
			// reach it on the window's thread, and errors show it again once closed.
			var log = logger as DockedForm;
			if (log != null)
				log.Show();

			if (!string.IsNullOrEmpty(gui.DefaultCommandClass))
				commandManager.DefaultCommand = GetCommand(gui.DefaultCommandClass);
		}

		#region Menus and toolbars from the Gui file

		/// <summary>
		/// The command named by an assembly-qualified class name: one instance per class, resolved
		/// through the container, which registers it on first use when the program has not.
		/// </summary>
		public ICommand GetCommand(string commandClass)
		{
			Type type = Type.GetType(commandClass, true);
			try
			{
				return (ICommand)resolver.Resolve(type);
			}
			catch (Castle.MicroKernel.ComponentNotFoundException)
			{
				container.AddComponent(type, Lifestyle.Singleton);
				return (ICommand)resolver.Resolve(type);
			}
		}

		private void BuildMenusAndToolbars()
		{
			foreach (GuiMenu menu in gui.MainMenu.Items)
			{
				var menuItem = new ToolStripMenuItem(menu.Text) { Name = menu.Name };
				foreach (GuiItem item in menu.Items)
					menuItem.DropDownItems.Add(CreateMenuItem(item));
				menuStrip.Items.Add(menuItem);
			}
			foreach (GuiToolbar toolbar in gui.Toolbars)
			{
				var toolStrip = new ToolStrip { Name = toolbar.Name, Visible = toolbar.Visible };
				foreach (GuiItem item in toolbar.Items)
					toolStrip.Items.Add(CreateToolbarItem(item));
				toolbars.Add(toolStrip);
			}
		}

		private ToolStripItem CreateMenuItem(GuiItem item)
		{
			if (item.ItemType == "Separator")
				return new ToolStripSeparator();
			var menuItem = new ToolStripMenuItem(item.Text) { Name = item.Name, Visible = item.Visible, Image = LoadImage(item) };
			foreach (GuiItem child in item.Buttons)
				menuItem.DropDownItems.Add(CreateMenuItem(child));
			if (!string.IsNullOrEmpty(item.ShortcutStr))
				menuItem.ShortcutKeys = (Keys)Enum.Parse(typeof(Shortcut), item.ShortcutStr);
			Bind(item, menuItem);
			return menuItem;
		}

		private ToolStripItem CreateToolbarItem(GuiItem item)
		{
			if (item.ItemType == "Separator")
				return new ToolStripSeparator();
			if (item.ItemType == "ComboBox")
			{
				var combo = new ToolStripComboBox { Name = item.Name, DropDownStyle = ComboBoxStyle.DropDownList, ToolTipText = item.Tooltip };
				if (item.Width > 0)
					combo.Width = item.Width;
				commandManager.AddListener((CommandUI)GetCommand(item.CommandClass), combo);
				return combo;
			}
			ToolStripItem button;
			if (item.Buttons.Count > 0)
			{
				var dropDown = item.DropDownType == DropDownType.SplitButton ? new ToolStripSplitButton() : (ToolStripDropDownItem)new ToolStripDropDownButton();
				foreach (GuiItem child in item.Buttons)
					dropDown.DropDownItems.Add(CreateMenuItem(child));
				button = dropDown;
			}
			else
				button = new ToolStripButton();
			button.Name = item.Name;
			button.Text = item.Text;
			button.Visible = item.Visible;
			button.Image = LoadImage(item);
			// Without an image the button shows its text.
			button.DisplayStyle = button.Image == null ? ToolStripItemDisplayStyle.Text : ToolStripItemDisplayStyle.Image;
			button.ToolTipText = item.Tooltip;
			Bind(item, button);
			return button;
		}

		private void Bind(GuiItem item, ToolStripItem toolStripItem)
		{
			if (string.IsNullOrEmpty(item.CommandClass))
				return;
			commandManager.AddListener(GetCommand(item.CommandClass), toolStripItem, LoadCursor(item));
		}

		private Image LoadImage(GuiItem item)
		{
			if (string.IsNullOrEmpty(item.ImageFile))
				return null;
			return Image.FromFile(Path.Combine(Path.Combine(guiFolder, gui.ImageFolder ?? ""), item.ImageFile));
		}

		private Cursor LoadCursor(GuiItem item)
		{
			string name = item.Cursor != null ? item.Cursor.Name : item.CursorFile;
			if (string.IsNullOrEmpty(name))
				return null;
			return new Cursor(Path.Combine(Path.Combine(guiFolder, gui.CursorFolder ?? ""), name));
		}

		#endregion

		#region Views

		/// <summary>
		/// Each visualization of the document is shown in a view window of its own, whose canvas
		/// a layer viewer draws on and hands the mouse and keys to the command manager.
		/// </summary>
		private void document_VisualizationAdded(object sender, VisualizationEventArgs e)
		{
			Visualization visualization = e.Visualization;
			// The view window itself is the viewer's canvas (the viewer's commands activate it as a form).
			var form = new FormView { MdiParent = this, Text = visualization.ToString() };
			VisualizationLayoutSettings layout = visualization.ViewerLayout;
			if (layout != null && layout.Width > 0 && layout.Height > 0)
				form.Bounds = new Rectangle(layout.X, layout.Y, layout.Width, layout.Height);
			else
				form.Bounds = new Rectangle(20 * views.Count, 20 * views.Count, 640, 480);
			Rectangle normalBounds = form.Bounds;
			views.Add(visualization, form);
			form.Show();
			if (layout != null && !string.IsNullOrEmpty(layout.State))
				savedStates.Add(form, (FormWindowState)Enum.Parse(typeof(FormWindowState), layout.State));

			var viewer = new LayerViewer(commandManager, framework, form, visualization, layerReaderManager);
			viewerCollection.AddViewer(viewer);
			form.KeyDown += (s, k) => commandManager.OnKeyDown(viewer, form, viewer.Painter, visualization.Trf, k);
			form.KeyUp += (s, k) => commandManager.OnKeyUp(viewer, form, viewer.Painter, visualization.Trf, k);
			form.KeyPress += (s, k) => commandManager.OnKeyPress(viewer, form, viewer.Painter, visualization.Trf, k);
			// The view that gets the focus is selected: Mono raises no Activated for a view activated
			// by its title bar once the focus was outside the views.
			form.GotFocus += delegate { document.SelectedVisualization = visualization; };
			// The layout is kept on the visualization, where the document saves it: the state, and
			// the bounds the window last had in the normal state.
			EventHandler keepLayout = delegate
			{
				if (form.WindowState == FormWindowState.Normal)
					normalBounds = form.Bounds;
				visualization.ViewerLayout = new VisualizationLayoutSettings
				{
					State = form.WindowState.ToString(),
					X = normalBounds.X,
					Y = normalBounds.Y,
					Width = normalBounds.Width,
					Height = normalBounds.Height
				};
			};
			form.Move += keepLayout;
			form.Resize += keepLayout;
			// Closing the window removes its view from the document, unless the preferences disable
			// closing views; the removal disposes it, once the window is done with its closing event.
			form.FormClosing += (s, c) =>
			{
				if (c.CloseReason == CloseReason.UserClosing && views.ContainsKey(visualization))
				{
					c.Cancel = true;
					if (!framework.PreferencesManager.Preferences.Advanced.DisableCloseViews)
						BeginInvoke((Action)(() => document.RemoveVisualization(visualization)));
				}
			};
			form.Disposed += delegate
			{
				viewerCollection.RemoveViewer(viewer);
				viewer.Dispose();
			};
			viewer.Refresh(true);
		}

		private void document_VisualizationRemoved(object sender, VisualizationEventArgs e)
		{
			FormView form;
			if (!views.TryGetValue(e.Visualization, out form))
				return;
			views.Remove(e.Visualization);
			form.Dispose();
			// With the focus outside the views (a docked pane), Mono raises neither MdiChildActivate nor
			// GotFocus for the view left active in place of the closed one: it is selected here.
			foreach (var pair in views)
				if (pair.Value == ActiveMdiChild)
					document.SelectedVisualization = pair.Key;
		}

		private void document_VisualizationNameChanged(object sender, VisualizationEventArgs e)
		{
			FormView form;
			if (views.TryGetValue(e.Visualization, out form))
				form.Text = e.Visualization.ToString();
		}

		private void document_SelectedVisualizationChanged(object sender, EventArgs e)
		{
			FormView form;
			if (document.SelectedVisualization != null && views.TryGetValue(document.SelectedVisualization, out form) && ActiveMdiChild != form)
				form.Activate();
		}

		#endregion

		/// <summary>
		/// Closing the window goes through the exit command, which asks to save what changed; it
		/// closes the window again once the document is exiting.
		/// </summary>
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			if (!document.Exiting)
			{
				e.Cancel = true;
				BeginInvoke((Action)(() => commandManager.ExecuteCommand(GetCommand(typeof(MdiCommands.CommandExit).AssemblyQualifiedName))));
				return;
			}
			base.OnFormClosing(e);
		}

		#region IFormMain Members

		public Form MainForm
		{
			get { return this; }
		}

		public Form[] Children
		{
			get { return MdiChildren; }
		}

		public GuiAppBehavior AppBehavior
		{
			get { return gui.AppBehavior; }
		}

		public event EventHandler NotificationCancelled = delegate { };

		public void SetIcon(Icon icon)
		{
			Icon = icon;
		}

		public void ArrangeIcons()
		{
			LayoutMdi(MdiLayout.ArrangeIcons);
		}

		public void LayoutCascade()
		{
			LayoutMdi(MdiLayout.Cascade);
		}

		public void LayoutHorizontal()
		{
			LayoutMdi(MdiLayout.TileHorizontal);
		}

		public void LayoutVertical()
		{
			LayoutMdi(MdiLayout.TileVertical);
		}

		/// <summary>
		/// May be called from any thread: the status bar changes on the window's thread.
		/// </summary>
		public void BeginLengthlyOperation(string str)
		{
			OnUIThread(() =>
			{
				labelBusy.Text = str;
				labelBusy.Visible = progressBusy.Visible = buttonCancel.Visible = true;
				Cursor = Cursors.AppStarting;
			});
		}

		public void EndLengthlyOperation()
		{
			OnUIThread(() =>
			{
				labelBusy.Visible = progressBusy.Visible = buttonCancel.Visible = false;
				Cursor = Cursors.Default;
			});
		}

		public void SetStatusMessage(string str)
		{
			statusStrip.DisplayMessage(str);
		}

		public void DisplaySelectionInfo(Selection selection)
		{
			statusStrip.DisplaySelection(selection);
		}

		#endregion

		private void OnUIThread(Action action)
		{
			if (IsDisposed)
				return;
			if (InvokeRequired)
				BeginInvoke(action);
			else
				action();
		}
	}
}
