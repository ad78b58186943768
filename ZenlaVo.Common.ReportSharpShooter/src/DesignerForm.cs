/*
 * Hosts a report template designer window that wires the report designer's named actions to menu
 * items and handles new, open, save and save-as itself. One ReportGenerator is shared: its data
 * sources feed the designer, and its Template is set or loaded before being shown as the
 * designer's Document. Before any new, open or close, CheckSaveDocument asks whether to save
 * unsaved changes. Before saving, image paths in Canvas controls are made relative to the target
 * folder by walking pages and nested containers.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using NineRays;
using NineRays.Reporting;
using NineRays.Reporting.Components;
using NineRays.Reporting.DOM;
using NineRays.Reporting.Designer;
using NineRays.Reporting.Export;
using NineRays.Reporting.Windows.Forms;
using NineRays.Basics.Localization;
namespace ZenlaVo.Common.ReportSharpShooter
{

	/// <summary>
	/// Forma de diseño de informes.
	/// </summary>
	class DesignerForm : Form, IDesignerTool
	{

		/// <summary>
		/// Exposes the generator whose Template tracks the document created or opened here, so
		/// callers can use its data sources and template.
		/// </summary>
		public ReportGenerator ReportGenerator
		{
			get { return this.reportGenerator; }
		}

		/// <summary>
		/// Starts true so that the property assignment in the constructor sees a change and runs
		/// the setter's hide logic.
		/// </summary>
		bool showErrorList = true;
		/// <summary>
		/// Created as a field initializer, so it already exists when the constructor hands its
		/// DataSources to the designer.
		/// </summary>
		private ReportGenerator reportGenerator = new NineRays.Reporting.Components.ReportGenerator();
		public DesignerForm()
		{
			// Must run first: it creates reportDesigner and the menu items that the next lines and
			// InitActions use.
			InitializeComponent();

			reportDesigner.DataSourceManager = this.reportGenerator.DataSources;

			InitActions();
			// Setting the field to true and then the property to false forces the setter past its
			// equality check, hiding the splitter and list and unchecking the menu item that
			// InitializeComponent left checked.
			showErrorList = true;
			ShowErrorList = false;
		}

		/// <summary>
		/// Binds each designer action, looked up by its string key, to the menu item that triggers
		/// it, then hooks the file actions so this form decides how documents are created, opened
		/// and saved.
		/// </summary>
		private void InitActions()
		{
			// Returns early if called before InitializeComponent has created the designer.
			if (reportDesigner == null)
				return;

			// Registers the form as a designer tool; its IDesignerTool members below do nothing.
			reportDesigner.Tools.Add(this);

			reportDesigner.Actions["SelectMode"].BindControl(selectMenuItem);
			reportDesigner.Actions["PanMode"].BindControl(this.panMenuItem);
			reportDesigner.Actions["ZoomInMode"].BindControl(this.zoomInMenuItem);
			reportDesigner.Actions["ZoomOutMode"].BindControl(this.zoomOutMenuItem);
			reportDesigner.Actions["WindowZoomMode"].BindControl(this.windowZoomMenuItem);
			reportDesigner.Actions["DynamicZoomMode"].BindControl(this.dynamicZoomMenuItem);

			reportDesigner.Actions["NewDocument"].BindControl(this.newMenuItem);
			reportDesigner.Actions["Open"].BindControl(this.openMenuItem);
			reportDesigner.Actions["Save"].BindControl(this.saveMenuItem);
			reportDesigner.Actions["SaveAs"].BindControl(this.saveAsMenuItem);
			reportDesigner.Actions["DeleteObjects"].BindControl(this.deleteObjectsMenuItem);
			reportDesigner.Actions["AddPage"].BindControl(this.addPageMenuItem);
			reportDesigner.Actions["DeletePage"].BindControl(this.deletePageMenuItem);
			reportDesigner.Actions["DocumentProperties"].BindControl(this.documentPropertiesMenuItem);
			reportDesigner.Actions["PageProperties"].BindControl(this.pagePropertiesMenuItem);

			reportDesigner.Actions["CutObjects"].BindControl(this.cutObjectsMenuItem);
			reportDesigner.Actions["CopyObjects"].BindControl(this.copyObjectsMenuItem);
			reportDesigner.Actions["PasteObjects"].BindControl(this.pasteObjectsMenuItem);

			reportDesigner.Actions["CustomZoom"].BindControl(this.customZoomMenuItem);
			reportDesigner.Actions["Undo"].BindControl(this.undoMenuItem);
			reportDesigner.Actions["Redo"].BindControl(this.redoMenuItem);

			reportDesigner.Actions["Preview"].BindControl(this.previewMenuItem);
			reportDesigner.Actions["CheckScript"].BindControl(this.testScriptMenuItem);

			reportDesigner.Actions["BringToFront"].BindControl(this.bringToFrontMenuItem);
			reportDesigner.Actions["MoveForward"].BindControl(this.moveForwardMenuItem);
			reportDesigner.Actions["MoveBack"].BindControl(this.moveBackMenuItem);
			reportDesigner.Actions["SendToBack"].BindControl(this.sendToBackMenuItem);

			reportDesigner.Actions["PageWidth"].BindControl(this.pageWidthMenuItem);
			reportDesigner.Actions["WholePage"].BindControl(this.wholePageMenuItem);
			reportDesigner.Actions["ActualSize"].BindControl(this.actualSizeMenuItem);

			reportDesigner.Actions["ShowGrid"].BindControl(this.showGridMenuItem);
			reportDesigner.Actions["SnapToGrid"].BindControl(this.snapToGridMenuItem);
			reportDesigner.Actions["ShowObjectBounds"].BindControl(this.showObjectBoundsMenuItem);
			reportDesigner.Actions["LayoutBands"].BindControl(this.layoutBandsMenuItem);
			reportDesigner.Actions["SelectLanguage"].BindControl(this.selectLanguageMenuItem);
			reportDesigner.Actions["ShowRulers"].BindControl(this.showRulersMenuItem);

			// Executing handlers set e.Handled, so these file operations use this form's dialogs
			// and file naming.
			reportDesigner.Actions["NewDocument"].Executing += new NineRays.Reporting.Windows.Forms.Action.ExecutingEventHandler(NewDocument_Executing);
			reportDesigner.Actions["Open"].Executing += new NineRays.Reporting.Windows.Forms.Action.ExecutingEventHandler(OpenDocument_Executing);
			// Open also gets an Execute handler that converts the opened document to its base
			// type.
			reportDesigner.Actions["Open"].Execute += new EventHandler(OpenDocument_Execute);
			reportDesigner.Actions["Save"].Executing += new NineRays.Reporting.Windows.Forms.Action.ExecutingEventHandler(SaveDocument_Executing);
			reportDesigner.Actions["SaveAs"].Executing += new NineRays.Reporting.Windows.Forms.Action.ExecutingEventHandler(SaveAsDocument_Executing);
		}

		public void UpdateTool(DesignerToolArgs arg)
		{

		}

		void IDesignerTool.SetStatusText(string text)
		{
		}

		/// <summary>
		/// Toggles the error list pane; the property setter keeps the pane, its splitter and the
		/// check mark in step.
		/// </summary>
		private void errorListMenuItem_Click(object sender, EventArgs e)
		{
			ShowErrorList = !ShowErrorList;
		}

		public bool ShowErrorList
		{
			get { return showErrorList; }
			set
			{
				// Only acts on a real change, so repeated assignments of the same value leave the
				// controls untouched.
				if (showErrorList != value)
				{
					showErrorList = value;
					this.errorListSplitter.Visible = value;
					this.errorList.Visible = value;
					errorListMenuItem.Checked = value;
				}
			}
		}

		private void exitMenuItem_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Closing is cancelled only when the user picks Cancel in the unsaved-changes prompt.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);
			e.Cancel = !CheckSaveDocument();
		}

		/// <summary>
		/// Runs when the localizer raises Localize; each GetString call takes a key in the
		/// DesignerForm section plus the English text used as the default.
		/// </summary>
		private void cl_Localize(object sender, EventArgs e)
		{
			this.Text = cl.GetString("Text", "Report Designer");
			this.exitMenuItem.Text = cl.GetString("ExitDesigner", "E&xit Designer");

			this.fileMenuItem.Text = cl.GetString("fileMenuItem", "&File");
			this.editMenuItem.Text = cl.GetString("editMenuItem", "&Edit");
			this.viewMenuItem.Text = cl.GetString("viewMenuItem", "&View");
			this.reportMenuItem.Text = cl.GetString("reportMenuItem", "&Report");
			this.windowMenuItem.Text = cl.GetString("windowMenuItem", "&Window");
			this.arrangeMenuItem.Text = cl.GetString("arrangeMenuItem", "Arrange");
			this.errorListMenuItem.Text = cl.GetString("errorListMenuItem", "&Error List");

			this.dataSourceTabPage.Text = cl.GetString("DataSources", "Data Sources");
			this.documentTreeTabPage.Text = cl.GetString("DocumentTree", "DocumentTree");
		}

		/// <summary>
		/// Opens the PDF manual with its associated application, looking in a different folder when
		/// run from a build output directory.
		/// </summary>
		private void manualMenuItem_Click(object sender, EventArgs e)
		{
			string path;

			path = System.Windows.Forms.Application.StartupPath;

			// Case-insensitive check, so bin\Debug and bin\Release both match.
			if (path.EndsWith(@"bin\debug", StringComparison.CurrentCultureIgnoreCase) || path.EndsWith(@"bin\release", StringComparison.CurrentCultureIgnoreCase))
			{
				// Goes up three levels from the build folder; for example, proj\bin\Debug resolves
				// to the folder holding proj, and then to Doc\Manual in it.
				path = System.IO.Path.GetFullPath(System.IO.Path.Combine(path, @"..\..\..\Doc\Manual\"));
			}
			else
				path = System.IO.Path.Combine(path, "Doc");

			string file = System.IO.Path.Combine(path, "Manual PrintDocumentDesigner.pdf");

			// A missing manual raises FileNotFoundException instead of showing a message.
			if (System.IO.File.Exists(file))
				System.Diagnostics.Process.Start(file);
			else
				throw new FileNotFoundException("No existe el archivo " + file);
		}

		/// <summary>
		/// Replaces the current document with an empty one named doc1 with a single page, unless
		/// the user cancels the save prompt.
		/// </summary>
		private void NewDocument_Executing(object sender, ExecutingEventArgs e)
		{
			if (CheckSaveDocument())
			{

				NineRays.Reporting.DOM.Document doc = new NineRays.Reporting.DOM.Document();
				doc.Name = "doc1";
				NineRays.Reporting.DOM.Page page1 = new NineRays.Reporting.DOM.Page();
				page1.Name = "page1";
				doc.Pages.Add(page1);

				// The same document object becomes both the generator's template and the
				// designer's document, keeping the two in step.
				reportDesigner.Document = this.reportGenerator.Template = doc;

				// An empty file name makes the next Save show a Save dialog.
				reportDesigner.DocFileName = string.Empty;
				this.Text = "Report Designer: ...";
			}

			// Set even when the prompt was cancelled, so the action is marked handled in every
			// case.
			e.Handled = true;
		}

		/// <summary>
		/// Lets the user pick a .dmrst or .rst file, loads it through the generator and shows the
		/// resulting template in the designer.
		/// </summary>
		private void OpenDocument_Executing(object sender, ExecutingEventArgs e)
		{
			if (CheckSaveDocument())
			{

				OpenFileDialog dlg = new OpenFileDialog();
				dlg.Filter = "*.dmrst|*.dmrst|*.rst|*.rst";

				using (dlg)
				{

					if (dlg.ShowDialog() == DialogResult.OK)
					{
						// Loading goes through the generator, so its Template, not a separate
						// copy, is what the designer edits.
						reportGenerator.LoadTemplate(dlg.FileName);
						reportDesigner.Document = reportGenerator.Template;

						// Se selecciona el nombre del fichero
						reportDesigner.DocFileName = System.IO.Path.GetExtension(dlg.FileName).ToLower() == ".rst" ? System.IO.Path.ChangeExtension(dlg.FileName, "dmrst") : dlg.FileName;
						// Without this, a file named invoice.rst would keep that name; with it,
						// the name becomes invoice.dmrst, so a later Save writes a new .dmrst file
						// instead of the .rst. ToLower makes .RST match too.
						this.Text = "Report Designer: " + reportDesigner.DocFileName;
					}
				}
			}

			e.Handled = true;
		}

		/// <summary>
		/// Replaces a loaded ReportDocument or Bratetia.Printing.PrintDocument with the result of
		/// its ConvertToBase; other types and a null document are left as they are.
		/// </summary>
		private void OpenDocument_Execute(object sender, EventArgs e)
		{
			if (reportDesigner.Document == null)
				return;

			if (reportDesigner.Document is ReportDocument)
				this.reportDesigner.Document = ((ReportDocument)reportDesigner.Document).ConvertToBase();
			else if (reportDesigner.Document is Bratetia.Printing.PrintDocument)
				this.reportDesigner.Document = ((Bratetia.Printing.PrintDocument)reportDesigner.Document).ConvertToBase();
		}

		/// <summary>
		/// Saves to the current file name, asking for one first when there is none.
		/// </summary>
		private void SaveDocument_Executing(object sender, ExecutingEventArgs e)
		{
			// Marked handled before the early return, so cancelling the dialog still counts as
			// handled.
			e.Handled = true;

			if (string.IsNullOrEmpty(reportDesigner.DocFileName))
			{
				// DefaultExt adds .dmrst when the user types a name without an extension.
				SaveFileDialog dlg = new SaveFileDialog
				{
					DefaultExt = "dmrst"
				};


				if (dlg.ShowDialog() == DialogResult.OK)
				{
					reportDesigner.DocFileName = dlg.FileName;
				}
				else
					return;
				this.Text = "Report Designer: " + reportDesigner.DocFileName;
			}

			// Canvas paths are rewritten relative to the target file's folder before writing, so
			// they match where the file will be.
			UpdateRelativePaths(reportDesigner.Document, System.IO.Path.GetDirectoryName(reportDesigner.DocFileName));
			reportDesigner.SaveDocument();
		}

		/// <summary>
		/// Always asks for a file name, then saves as Save does; cancelling leaves the file name
		/// and title unchanged.
		/// </summary>
		private void SaveAsDocument_Executing(object sender, ExecutingEventArgs e)
		{
			e.Handled = true;

			SaveFileDialog dlg = new SaveFileDialog
			{
				DefaultExt = "dmrst"
			};

			if (dlg.ShowDialog() == DialogResult.OK)
			{
				reportDesigner.DocFileName = dlg.FileName;

				UpdateRelativePaths(reportDesigner.Document, System.IO.Path.GetDirectoryName(reportDesigner.DocFileName));
				reportDesigner.SaveDocument();
				this.Text = "Report Designer: " + reportDesigner.DocFileName;
			}
		}

		/// <summary>
		/// Returns false only when the user cancels the prompt. Yes saves first and No discards
		/// changes; both return true, as does an unmodified document without any prompt.
		/// </summary>
		private bool CheckSaveDocument()
		{
			if (reportDesigner.IsModified)
			{
				// The prompt text is localized and the caption is fixed.
				DialogResult result = MessageBox.Show(cl.GetString("DocumentNotSaved", "Document is not saved. Save document?"), "Print Designer",
									 MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

				if (result == DialogResult.Cancel)
					return false;
				else if (result == DialogResult.Yes)
					reportDesigner.SaveDocument();
			}

			return true;
		}

		/// <summary>
		/// Walks every page of the document and applies the container overload to each one.
		/// </summary>
		private static void UpdateRelativePaths(NineRays.Reporting.DOM.Document document, string referencePath)
		{
			foreach (Page page in document.Pages)
			{
				UpdateRelativePaths(page, referencePath);
			}
		}

		/// <summary>
		/// Depth-first walk: a Canvas rewrites its own paths and is not descended into, while other
		/// ContainerControls are recursed into. Plain controls are skipped.
		/// </summary>
		private static void UpdateRelativePaths(NineRays.Reporting.DOM.IContainerControl container, string referencePath)
		{
			// A null container throws ArgumentNullException instead of failing inside the loop.
			if (container == null)
				throw new ArgumentNullException("container");

			foreach (ReportControl ctl in container.Controls)
			{
				if (ctl is Canvas)
				{
					((Canvas)ctl).UpdateRelativePaths(referencePath);
				}
				else if (ctl is NineRays.Reporting.DOM.ContainerControl)
					UpdateRelativePaths((NineRays.Reporting.DOM.ContainerControl)ctl, referencePath);
			}
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Disposes the components container, and with it the main menu and localizer, only on
			// an explicit Dispose and not from a finalizer.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region InitializeComponent
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DesignerForm));
			this.reportDesigner = new NineRays.Reporting.Designer.ReportDesigner();
			this.statusBar = new NineRays.Reporting.Designer.DesignerStatusBar();
			this.panel1 = new System.Windows.Forms.Panel();
			this.objectsPropertyGrid = new NineRays.Reporting.Designer.DesignerPropertyGrid();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.tabControl = new System.Windows.Forms.TabControl();
			this.documentTreeTabPage = new System.Windows.Forms.TabPage();
			this.documentTree = new NineRays.Reporting.Designer.DesignerDocumentTree();
			this.dataSourceTabPage = new System.Windows.Forms.TabPage();
			this.dataTree = new NineRays.Reporting.Designer.DesignerDataSourcesTree();
			this.errorList = new NineRays.Reporting.Designer.DesignerErrorList();
			this.errorListSplitter = new System.Windows.Forms.Splitter();
			this.splitter3 = new System.Windows.Forms.Splitter();
			this.mainMenu = new System.Windows.Forms.MainMenu(this.components);
			this.fileMenuItem = new System.Windows.Forms.MenuItem();
			this.newMenuItem = new System.Windows.Forms.MenuItem();
			this.openMenuItem = new System.Windows.Forms.MenuItem();
			this.saveMenuItem = new System.Windows.Forms.MenuItem();
			this.saveAsMenuItem = new System.Windows.Forms.MenuItem();
			this.menuItem6 = new System.Windows.Forms.MenuItem();
			this.selectLanguageMenuItem = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.exitMenuItem = new System.Windows.Forms.MenuItem();
			this.editMenuItem = new System.Windows.Forms.MenuItem();
			this.undoMenuItem = new System.Windows.Forms.MenuItem();
			this.redoMenuItem = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.cutObjectsMenuItem = new System.Windows.Forms.MenuItem();
			this.copyObjectsMenuItem = new System.Windows.Forms.MenuItem();
			this.pasteObjectsMenuItem = new System.Windows.Forms.MenuItem();
			this.deleteObjectsMenuItem = new System.Windows.Forms.MenuItem();
			this.menuItem9 = new System.Windows.Forms.MenuItem();
			this.arrangeMenuItem = new System.Windows.Forms.MenuItem();
			this.bringToFrontMenuItem = new System.Windows.Forms.MenuItem();
			this.moveForwardMenuItem = new System.Windows.Forms.MenuItem();
			this.moveBackMenuItem = new System.Windows.Forms.MenuItem();
			this.sendToBackMenuItem = new System.Windows.Forms.MenuItem();
			this.viewMenuItem = new System.Windows.Forms.MenuItem();
			this.selectMenuItem = new System.Windows.Forms.MenuItem();
			this.panMenuItem = new System.Windows.Forms.MenuItem();
			this.viewSep1MenuItem = new System.Windows.Forms.MenuItem();
			this.pageWidthMenuItem = new System.Windows.Forms.MenuItem();
			this.wholePageMenuItem = new System.Windows.Forms.MenuItem();
			this.actualSizeMenuItem = new System.Windows.Forms.MenuItem();
			this.menuItem13 = new System.Windows.Forms.MenuItem();
			this.zoomInMenuItem = new System.Windows.Forms.MenuItem();
			this.zoomOutMenuItem = new System.Windows.Forms.MenuItem();
			this.windowZoomMenuItem = new System.Windows.Forms.MenuItem();
			this.dynamicZoomMenuItem = new System.Windows.Forms.MenuItem();
			this.customZoomMenuItem = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.showGridMenuItem = new System.Windows.Forms.MenuItem();
			this.snapToGridMenuItem = new System.Windows.Forms.MenuItem();
			this.showObjectBoundsMenuItem = new System.Windows.Forms.MenuItem();
			this.layoutBandsMenuItem = new System.Windows.Forms.MenuItem();
			this.showRulersMenuItem = new System.Windows.Forms.MenuItem();
			this.reportMenuItem = new System.Windows.Forms.MenuItem();
			this.documentPropertiesMenuItem = new System.Windows.Forms.MenuItem();
			this.pagePropertiesMenuItem = new System.Windows.Forms.MenuItem();
			this.menuItem16 = new System.Windows.Forms.MenuItem();
			this.addPageMenuItem = new System.Windows.Forms.MenuItem();
			this.deletePageMenuItem = new System.Windows.Forms.MenuItem();
			this.sepMenuItem2 = new System.Windows.Forms.MenuItem();
			this.testScriptMenuItem = new System.Windows.Forms.MenuItem();
			this.previewMenuItem = new System.Windows.Forms.MenuItem();
			this.windowMenuItem = new System.Windows.Forms.MenuItem();
			this.errorListMenuItem = new System.Windows.Forms.MenuItem();
			this.toolBar = new NineRays.Reporting.Designer.DesignerToolBar();
			this.panel2 = new System.Windows.Forms.Panel();
			this.toolBox = new NineRays.Reporting.Designer.DesignerToolBox();
			this.panel3 = new System.Windows.Forms.Panel();
			this.splitter2 = new System.Windows.Forms.Splitter();
			this.cl = new NineRays.Basics.Localization.ControlLocalizer(this.components);
			this.panel1.SuspendLayout();
			this.tabControl.SuspendLayout();
			this.documentTreeTabPage.SuspendLayout();
			this.dataSourceTabPage.SuspendLayout();
			this.panel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// reportDesigner
			// 
			this.reportDesigner.DocFileName = "";
			this.reportDesigner.Dock = System.Windows.Forms.DockStyle.Fill;
			this.reportDesigner.Document = null;
			this.reportDesigner.Location = new System.Drawing.Point(44, 26);
			this.reportDesigner.Name = "reportDesigner";
			this.reportDesigner.PageNumber = 0;
			this.reportDesigner.Size = new System.Drawing.Size(642, 541);
			this.reportDesigner.TabIndex = 5;
			// 
			// statusBar
			// 
			this.statusBar.Designer = this.reportDesigner;
			this.statusBar.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.statusBar.Location = new System.Drawing.Point(0, 686);
			this.statusBar.Name = "statusBar";
			this.statusBar.Size = new System.Drawing.Size(937, 24);
			this.statusBar.TabIndex = 1;
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.objectsPropertyGrid);
			this.panel1.Controls.Add(this.splitter1);
			this.panel1.Controls.Add(this.tabControl);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Right;
			this.panel1.Location = new System.Drawing.Point(689, 26);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(248, 541);
			this.panel1.TabIndex = 3;
			// 
			// objectsPropertyGrid
			// 
			this.objectsPropertyGrid.Designer = this.reportDesigner;
			this.objectsPropertyGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.objectsPropertyGrid.Location = new System.Drawing.Point(0, 314);
			this.objectsPropertyGrid.Name = "objectsPropertyGrid";
			this.objectsPropertyGrid.Padding = new System.Windows.Forms.Padding(2);
			this.objectsPropertyGrid.Size = new System.Drawing.Size(248, 227);
			this.objectsPropertyGrid.TabIndex = 2;
			// 
			// splitter1
			// 
			this.splitter1.Dock = System.Windows.Forms.DockStyle.Top;
			this.splitter1.Location = new System.Drawing.Point(0, 311);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(248, 3);
			this.splitter1.TabIndex = 1;
			this.splitter1.TabStop = false;
			// 
			// tabControl
			// 
			this.tabControl.Controls.Add(this.documentTreeTabPage);
			this.tabControl.Controls.Add(this.dataSourceTabPage);
			this.tabControl.Dock = System.Windows.Forms.DockStyle.Top;
			this.tabControl.Location = new System.Drawing.Point(0, 0);
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			this.tabControl.Size = new System.Drawing.Size(248, 311);
			this.tabControl.TabIndex = 0;
			// 
			// documentTreeTabPage
			// 
			this.documentTreeTabPage.Controls.Add(this.documentTree);
			this.documentTreeTabPage.Location = new System.Drawing.Point(4, 22);
			this.documentTreeTabPage.Name = "documentTreeTabPage";
			this.documentTreeTabPage.Size = new System.Drawing.Size(240, 285);
			this.documentTreeTabPage.TabIndex = 0;
			this.documentTreeTabPage.Text = "DocumentTree";
			// 
			// documentTree
			// 
			this.documentTree.Designer = this.reportDesigner;
			this.documentTree.Dock = System.Windows.Forms.DockStyle.Fill;
			this.documentTree.Location = new System.Drawing.Point(0, 0);
			this.documentTree.Name = "documentTree";
			this.documentTree.Size = new System.Drawing.Size(240, 285);
			this.documentTree.TabIndex = 0;
			// 
			// dataSourceTabPage
			// 
			this.dataSourceTabPage.Controls.Add(this.dataTree);
			this.dataSourceTabPage.Location = new System.Drawing.Point(4, 22);
			this.dataSourceTabPage.Name = "dataSourceTabPage";
			this.dataSourceTabPage.Size = new System.Drawing.Size(240, 285);
			this.dataSourceTabPage.TabIndex = 1;
			this.dataSourceTabPage.Text = "DataSource";
			// 
			// dataTree
			// 
			this.dataTree.Designer = this.reportDesigner;
			this.dataTree.Dock = System.Windows.Forms.DockStyle.Fill;
			this.dataTree.Location = new System.Drawing.Point(0, 0);
			this.dataTree.Name = "dataTree";
			this.dataTree.Size = new System.Drawing.Size(240, 285);
			this.dataTree.TabIndex = 0;
			// 
			// errorList
			// 
			this.errorList.Designer = this.reportDesigner;
			this.errorList.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.errorList.Location = new System.Drawing.Point(0, 570);
			this.errorList.Name = "errorList";
			this.errorList.Size = new System.Drawing.Size(937, 116);
			this.errorList.TabIndex = 4;
			// 
			// errorListSplitter
			// 
			this.errorListSplitter.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.errorListSplitter.Location = new System.Drawing.Point(0, 567);
			this.errorListSplitter.Name = "errorListSplitter";
			this.errorListSplitter.Size = new System.Drawing.Size(937, 3);
			this.errorListSplitter.TabIndex = 6;
			this.errorListSplitter.TabStop = false;
			// 
			// splitter3
			// 
			this.splitter3.Dock = System.Windows.Forms.DockStyle.Right;
			this.splitter3.Location = new System.Drawing.Point(686, 26);
			this.splitter3.Name = "splitter3";
			this.splitter3.Size = new System.Drawing.Size(3, 541);
			this.splitter3.TabIndex = 7;
			this.splitter3.TabStop = false;
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.fileMenuItem,
            this.editMenuItem,
            this.viewMenuItem,
            this.reportMenuItem,
            this.windowMenuItem});
			// 
			// fileMenuItem
			// 
			this.fileMenuItem.Index = 0;
			this.fileMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.newMenuItem,
            this.openMenuItem,
            this.saveMenuItem,
            this.saveAsMenuItem,
            this.menuItem6,
            this.selectLanguageMenuItem,
            this.menuItem2,
            this.exitMenuItem});
			this.fileMenuItem.Text = "&File";
			// 
			// newMenuItem
			// 
			this.newMenuItem.Index = 0;
			this.newMenuItem.Shortcut = System.Windows.Forms.Shortcut.CtrlN;
			this.newMenuItem.Text = "&New";
			// 
			// openMenuItem
			// 
			this.openMenuItem.Index = 1;
			this.openMenuItem.Shortcut = System.Windows.Forms.Shortcut.CtrlO;
			this.openMenuItem.Text = "&Open";
			// 
			// saveMenuItem
			// 
			this.saveMenuItem.Index = 2;
			this.saveMenuItem.Shortcut = System.Windows.Forms.Shortcut.CtrlS;
			this.saveMenuItem.Text = "&Save";
			// 
			// saveAsMenuItem
			// 
			this.saveAsMenuItem.Index = 3;
			this.saveAsMenuItem.Shortcut = System.Windows.Forms.Shortcut.CtrlShiftS;
			this.saveAsMenuItem.Text = "Save &As ...";
			// 
			// menuItem6
			// 
			this.menuItem6.Index = 4;
			this.menuItem6.Text = "-";
			// 
			// selectLanguageMenuItem
			// 
			this.selectLanguageMenuItem.Index = 5;
			this.selectLanguageMenuItem.Text = "Select Language";
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 6;
			this.menuItem2.Text = "-";
			// 
			// exitMenuItem
			// 
			this.exitMenuItem.Index = 7;
			this.exitMenuItem.Text = "E&xit Designer";
			this.exitMenuItem.Click += new System.EventHandler(this.exitMenuItem_Click);
			// 
			// editMenuItem
			// 
			this.editMenuItem.Index = 1;
			this.editMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.undoMenuItem,
            this.redoMenuItem,
            this.menuItem1,
            this.cutObjectsMenuItem,
            this.copyObjectsMenuItem,
            this.pasteObjectsMenuItem,
            this.deleteObjectsMenuItem,
            this.menuItem9,
            this.arrangeMenuItem});
			this.editMenuItem.Text = "&Edit";
			// 
			// undoMenuItem
			// 
			this.undoMenuItem.Index = 0;
			this.undoMenuItem.Text = "Undo";
			// 
			// redoMenuItem
			// 
			this.redoMenuItem.Index = 1;
			this.redoMenuItem.Text = "Redo";
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 2;
			this.menuItem1.Text = "-";
			// 
			// cutObjectsMenuItem
			// 
			this.cutObjectsMenuItem.Index = 3;
			this.cutObjectsMenuItem.Shortcut = System.Windows.Forms.Shortcut.CtrlX;
			this.cutObjectsMenuItem.Text = "C&ut";
			// 
			// copyObjectsMenuItem
			// 
			this.copyObjectsMenuItem.Index = 4;
			this.copyObjectsMenuItem.Shortcut = System.Windows.Forms.Shortcut.CtrlC;
			this.copyObjectsMenuItem.Text = "&Copy";
			// 
			// pasteObjectsMenuItem
			// 
			this.pasteObjectsMenuItem.Index = 5;
			this.pasteObjectsMenuItem.Shortcut = System.Windows.Forms.Shortcut.CtrlV;
			this.pasteObjectsMenuItem.Text = "&Paste";
			// 
			// deleteObjectsMenuItem
			// 
			this.deleteObjectsMenuItem.Index = 6;
			this.deleteObjectsMenuItem.Shortcut = System.Windows.Forms.Shortcut.CtrlD;
			this.deleteObjectsMenuItem.Text = "&Delete";
			// 
			// menuItem9
			// 
			this.menuItem9.Index = 7;
			this.menuItem9.Text = "-";
			// 
			// arrangeMenuItem
			// 
			this.arrangeMenuItem.Index = 8;
			this.arrangeMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.bringToFrontMenuItem,
            this.moveForwardMenuItem,
            this.moveBackMenuItem,
            this.sendToBackMenuItem});
			this.arrangeMenuItem.Text = "&Arrange";
			// 
			// bringToFrontMenuItem
			// 
			this.bringToFrontMenuItem.Index = 0;
			this.bringToFrontMenuItem.Text = "Put to Back";
			// 
			// moveForwardMenuItem
			// 
			this.moveForwardMenuItem.Index = 1;
			this.moveForwardMenuItem.Text = "Move To Front";
			// 
			// moveBackMenuItem
			// 
			this.moveBackMenuItem.Index = 2;
			this.moveBackMenuItem.Text = "Move Forward";
			// 
			// sendToBackMenuItem
			// 
			this.sendToBackMenuItem.Index = 3;
			this.sendToBackMenuItem.Text = "MoveBackward";
			// 
			// viewMenuItem
			// 
			this.viewMenuItem.Index = 2;
			this.viewMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.selectMenuItem,
            this.panMenuItem,
            this.viewSep1MenuItem,
            this.pageWidthMenuItem,
            this.wholePageMenuItem,
            this.actualSizeMenuItem,
            this.menuItem13,
            this.zoomInMenuItem,
            this.zoomOutMenuItem,
            this.windowZoomMenuItem,
            this.dynamicZoomMenuItem,
            this.customZoomMenuItem,
            this.menuItem3,
            this.showGridMenuItem,
            this.snapToGridMenuItem,
            this.showObjectBoundsMenuItem,
            this.layoutBandsMenuItem,
            this.showRulersMenuItem});
			this.viewMenuItem.Text = "&View";
			// 
			// selectMenuItem
			// 
			this.selectMenuItem.Index = 0;
			this.selectMenuItem.Text = "Select";
			// 
			// panMenuItem
			// 
			this.panMenuItem.Index = 1;
			this.panMenuItem.Text = "Pan";
			// 
			// viewSep1MenuItem
			// 
			this.viewSep1MenuItem.Index = 2;
			this.viewSep1MenuItem.Text = "-";
			// 
			// pageWidthMenuItem
			// 
			this.pageWidthMenuItem.Index = 3;
			this.pageWidthMenuItem.Text = "PageWidth";
			// 
			// wholePageMenuItem
			// 
			this.wholePageMenuItem.Index = 4;
			this.wholePageMenuItem.Text = "WholePage";
			// 
			// actualSizeMenuItem
			// 
			this.actualSizeMenuItem.Index = 5;
			this.actualSizeMenuItem.Text = "ActualSize";
			// 
			// menuItem13
			// 
			this.menuItem13.Index = 6;
			this.menuItem13.Text = "-";
			// 
			// zoomInMenuItem
			// 
			this.zoomInMenuItem.Index = 7;
			this.zoomInMenuItem.Text = "ZoomIn";
			// 
			// zoomOutMenuItem
			// 
			this.zoomOutMenuItem.Index = 8;
			this.zoomOutMenuItem.Text = "ZoomOut";
			// 
			// windowZoomMenuItem
			// 
			this.windowZoomMenuItem.Index = 9;
			this.windowZoomMenuItem.Text = "WindowZoom";
			// 
			// dynamicZoomMenuItem
			// 
			this.dynamicZoomMenuItem.Index = 10;
			this.dynamicZoomMenuItem.Text = "DynamicZoom";
			// 
			// customZoomMenuItem
			// 
			this.customZoomMenuItem.Index = 11;
			this.customZoomMenuItem.Text = "CustomZoom";
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 12;
			this.menuItem3.Text = "-";
			// 
			// showGridMenuItem
			// 
			this.showGridMenuItem.Index = 13;
			this.showGridMenuItem.Text = "ShowGrid";
			// 
			// snapToGridMenuItem
			// 
			this.snapToGridMenuItem.Index = 14;
			this.snapToGridMenuItem.Text = "SnapToGrid";
			// 
			// showObjectBoundsMenuItem
			// 
			this.showObjectBoundsMenuItem.Index = 15;
			this.showObjectBoundsMenuItem.Text = "ShowObjectBounds";
			// 
			// layoutBandsMenuItem
			// 
			this.layoutBandsMenuItem.Index = 16;
			this.layoutBandsMenuItem.Text = "LayoutBand";
			// 
			// showRulersMenuItem
			// 
			this.showRulersMenuItem.Checked = true;
			this.showRulersMenuItem.Index = 17;
			this.showRulersMenuItem.Text = "Show Rulers";
			// 
			// reportMenuItem
			// 
			this.reportMenuItem.Index = 3;
			this.reportMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.documentPropertiesMenuItem,
            this.pagePropertiesMenuItem,
            this.menuItem16,
            this.addPageMenuItem,
            this.deletePageMenuItem,
            this.sepMenuItem2,
            this.testScriptMenuItem,
            this.previewMenuItem});
			this.reportMenuItem.Text = "&Report";
			// 
			// documentPropertiesMenuItem
			// 
			this.documentPropertiesMenuItem.Index = 0;
			this.documentPropertiesMenuItem.Text = "D&ocument properties";
			// 
			// pagePropertiesMenuItem
			// 
			this.pagePropertiesMenuItem.Index = 1;
			this.pagePropertiesMenuItem.Text = "&Page  properties";
			// 
			// menuItem16
			// 
			this.menuItem16.Index = 2;
			this.menuItem16.Text = "-";
			// 
			// addPageMenuItem
			// 
			this.addPageMenuItem.Index = 3;
			this.addPageMenuItem.Text = "&Add Page";
			// 
			// deletePageMenuItem
			// 
			this.deletePageMenuItem.Index = 4;
			this.deletePageMenuItem.Text = "&Delete Page";
			// 
			// sepMenuItem2
			// 
			this.sepMenuItem2.Index = 5;
			this.sepMenuItem2.Text = "-";
			// 
			// testScriptMenuItem
			// 
			this.testScriptMenuItem.Index = 6;
			this.testScriptMenuItem.Text = "&Test Script";
			// 
			// previewMenuItem
			// 
			this.previewMenuItem.Index = 7;
			this.previewMenuItem.Text = "P&review Report";
			// 
			// windowMenuItem
			// 
			this.windowMenuItem.Index = 4;
			this.windowMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.errorListMenuItem});
			this.windowMenuItem.Text = "&Window";
			// 
			// errorListMenuItem
			// 
			this.errorListMenuItem.Checked = true;
			this.errorListMenuItem.Index = 0;
			this.errorListMenuItem.Shortcut = System.Windows.Forms.Shortcut.CtrlE;
			this.errorListMenuItem.Text = "&Error List";
			this.errorListMenuItem.Click += new System.EventHandler(this.errorListMenuItem_Click);
			// 
			// toolBar
			// 
			this.toolBar.Designer = this.reportDesigner;
			this.toolBar.Dock = System.Windows.Forms.DockStyle.Top;
			this.toolBar.Location = new System.Drawing.Point(0, 0);
			this.toolBar.Name = "toolBar";
			this.toolBar.Size = new System.Drawing.Size(937, 26);
			this.toolBar.TabIndex = 9;
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.toolBox);
			this.panel2.Controls.Add(this.panel3);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Left;
			this.panel2.Location = new System.Drawing.Point(0, 26);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(44, 541);
			this.panel2.TabIndex = 10;
			// 
			// toolBox
			// 
			this.toolBox.Designer = this.reportDesigner;
			this.toolBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.toolBox.Location = new System.Drawing.Point(0, 30);
			this.toolBox.Name = "toolBox";
			this.toolBox.Padding = new System.Windows.Forms.Padding(5, 0, 0, 0);
			this.toolBox.Size = new System.Drawing.Size(44, 511);
			this.toolBox.TabIndex = 3;
			// 
			// panel3
			// 
			this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel3.Location = new System.Drawing.Point(0, 0);
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(44, 30);
			this.panel3.TabIndex = 4;
			// 
			// splitter2
			// 
			this.splitter2.Location = new System.Drawing.Point(44, 26);
			this.splitter2.Name = "splitter2";
			this.splitter2.Size = new System.Drawing.Size(3, 541);
			this.splitter2.TabIndex = 15;
			this.splitter2.TabStop = false;
			// 
			// cl
			// 
			this.cl.Control = this;
			this.cl.Section = "DesignerForm";
			this.cl.Localize += new EventHandler(cl_Localize);
			// 
			// DesignerForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.ClientSize = new System.Drawing.Size(937, 710);
			this.Controls.Add(this.splitter2);
			this.Controls.Add(this.reportDesigner);
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.splitter3);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.toolBar);
			this.Controls.Add(this.errorListSplitter);
			this.Controls.Add(this.errorList);
			this.Controls.Add(this.statusBar);
			this.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.mainMenu;
			this.Name = "DesignerForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Report Document Designer";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.panel1.ResumeLayout(false);
			this.tabControl.ResumeLayout(false);
			this.documentTreeTabPage.ResumeLayout(false);
			this.dataSourceTabPage.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Owns the non-visual components created in InitializeComponent so Dispose can release
		/// them.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private NineRays.Reporting.Designer.DesignerStatusBar statusBar;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Splitter splitter1;
		private NineRays.Reporting.Designer.DesignerPropertyGrid objectsPropertyGrid;
		private NineRays.Reporting.Designer.DesignerDocumentTree documentTree;
		private System.Windows.Forms.TabControl tabControl;
		/// <summary>
		/// Central editing surface; the property grid, trees, error list, toolbar, toolbox and
		/// status bar are each pointed at it through their Designer property.
		/// </summary>
		private NineRays.Reporting.Designer.ReportDesigner reportDesigner;
		private NineRays.Reporting.Designer.DesignerDataSourcesTree dataTree;
		private NineRays.Reporting.Designer.DesignerErrorList errorList;
		private System.Windows.Forms.Splitter splitter3;
		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.MenuItem fileMenuItem;
		private System.Windows.Forms.MenuItem newMenuItem;
		private System.Windows.Forms.MenuItem openMenuItem;
		private System.Windows.Forms.MenuItem saveMenuItem;
		private System.Windows.Forms.MenuItem saveAsMenuItem;
		private System.Windows.Forms.MenuItem menuItem6;
		private System.Windows.Forms.MenuItem selectLanguageMenuItem;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem exitMenuItem;
		private System.Windows.Forms.MenuItem editMenuItem;
		private System.Windows.Forms.MenuItem undoMenuItem;
		private System.Windows.Forms.MenuItem redoMenuItem;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem cutObjectsMenuItem;
		private System.Windows.Forms.MenuItem copyObjectsMenuItem;
		private System.Windows.Forms.MenuItem pasteObjectsMenuItem;
		private System.Windows.Forms.MenuItem deleteObjectsMenuItem;
		private System.Windows.Forms.MenuItem menuItem9;
		private System.Windows.Forms.MenuItem arrangeMenuItem;
		private System.Windows.Forms.MenuItem bringToFrontMenuItem;
		private System.Windows.Forms.MenuItem moveForwardMenuItem;
		private System.Windows.Forms.MenuItem moveBackMenuItem;
		private System.Windows.Forms.MenuItem sendToBackMenuItem;
		private System.Windows.Forms.MenuItem viewMenuItem;
		private System.Windows.Forms.MenuItem selectMenuItem;
		private System.Windows.Forms.MenuItem panMenuItem;
		private System.Windows.Forms.MenuItem viewSep1MenuItem;
		private System.Windows.Forms.MenuItem pageWidthMenuItem;
		private System.Windows.Forms.MenuItem wholePageMenuItem;
		private System.Windows.Forms.MenuItem actualSizeMenuItem;
		private System.Windows.Forms.MenuItem menuItem13;
		private System.Windows.Forms.MenuItem zoomInMenuItem;
		private System.Windows.Forms.MenuItem zoomOutMenuItem;
		private System.Windows.Forms.MenuItem windowZoomMenuItem;
		private System.Windows.Forms.MenuItem dynamicZoomMenuItem;
		private System.Windows.Forms.MenuItem customZoomMenuItem;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem showGridMenuItem;
		private System.Windows.Forms.MenuItem snapToGridMenuItem;
		private System.Windows.Forms.MenuItem showObjectBoundsMenuItem;
		private System.Windows.Forms.MenuItem layoutBandsMenuItem;
		private System.Windows.Forms.MenuItem showRulersMenuItem;
		private System.Windows.Forms.MenuItem reportMenuItem;
		private System.Windows.Forms.MenuItem documentPropertiesMenuItem;
		private System.Windows.Forms.MenuItem pagePropertiesMenuItem;
		private System.Windows.Forms.MenuItem menuItem16;
		private System.Windows.Forms.MenuItem addPageMenuItem;
		private System.Windows.Forms.MenuItem deletePageMenuItem;
		private System.Windows.Forms.MenuItem sepMenuItem2;
		private System.Windows.Forms.MenuItem testScriptMenuItem;
		private System.Windows.Forms.MenuItem previewMenuItem;
		private System.Windows.Forms.MenuItem windowMenuItem;
		private System.Windows.Forms.MenuItem errorListMenuItem;
		private NineRays.Reporting.Designer.DesignerToolBar toolBar;
		private System.Windows.Forms.Panel panel2;
		private NineRays.Reporting.Designer.DesignerToolBox toolBox;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.TabPage documentTreeTabPage;
		private System.Windows.Forms.TabPage dataSourceTabPage;
		private System.Windows.Forms.Splitter errorListSplitter;
		private System.Windows.Forms.Splitter splitter2;
		/// <summary>
		/// Localizer attached to this form with section DesignerForm; its Localize event drives
		/// cl_Localize, and CheckSaveDocument also reads strings from it.
		/// </summary>
		private NineRays.Basics.Localization.ControlLocalizer cl;

		#endregion
	}
}
