/*
 * A docked tool window that holds one print template, previews its thumbnail and renders PDF
 * output from it. SetTemplate checks the extension and builds a separate print document to get the
 * thumbnail; only after that succeeds does it store the path, and Reset clears it. UpdateForm
 * reruns on layer, selection and visualization events and gates the print buttons on the template,
 * the selected layer and the selected visualization. Both print actions clear the factory's temp
 * files, fill a new print document from the template with data and view settings, close it and
 * pass its PdfFile to Process.Start.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using WeifenLuo.WinFormsUI.Docking;
using ZenlaVo.Common.WinControls;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.Printing;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.DocumentModel.Settings;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.DinaMap.Data;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Data;
using System.Diagnostics;
using ZenlaVo.Common.DinaMap.Preferences;
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.DocumentModel.EventArguments;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Printing
{
	public partial class FormPrint : DockedForm
	{
		/// <summary>
		/// These are description|pattern pairs for OpenFileDialog. TemplateExtensions must list the
		/// same extensions, because SetTemplate rejects any other. The comparison ignores case, so
		/// ".DMRST" passes.
		/// </summary>
		public const string TemplateExtensionsFilter = "*.dmrst|*.dmrst|*.rst|*.rst";
		public string[] TemplateExtensions = { ".dmrst", ".rst" };

		#region Texts
		private static string MSG_Title = "Imprimir";
		private static string MSG_NoSelectedRst = "No hay plantilla seleccionada";
		private static string MSG_NoSelectedLayer = "No hay capa seleccionada";
		private static string MSG_NoSelectedView = "No hay ninguna vista seleccionada";
		private static string MSG_NoExtension = "No hay extensión visible";
		private static string MSG_ElementsToPrint = "Elementos a imprimir";
		private static string MSG_SelectRst = "Seleccione una plantilla de impresión";
		private static string MSG_GeneratingReport = "Generando informe";
		private static string MSG_ProcessingEntity = "Procesando entidad";
		private static string MSG_ProcessingExtension = "Generando impresión para la vista actual";
		private static string MSG_AllSelectedGeometriesAreEmpty = "Todas las geometrías seleccionadas están vacías";
		private static string MSG_SetTemplateFailed = "No se pudo cargar la plantilla '{0}':";
		/// <summary>
		/// This message is composed while the static fields initialize, which happens before the
		/// static constructor runs. It keeps the {0} placeholder that SetTemplate fills with the
		/// path.
		/// </summary>
		private static string MSG_UnknownTemplateExtension = MSG_SetTemplateFailed + " no tiene una extensión reconocida.";
		#endregion

		/// <summary>
		/// Runs once, after the static message fields above already hold their initial values.
		/// </summary>
		static FormPrint()
		{
			Helpers.TranslateMessages<FormPrint>();
		}

		#region Fields
		private readonly IFramework _framework;
		private readonly IPrintDocumentFactory _printDocumentFactory;
		private readonly ICommandManager commandManager;
		private readonly IDataSourceManager dataSourceManager;
		private readonly IPreferencesManager preferencesManager;
		/// <summary>
		/// Holds the expanded path of the current template. Null or empty means there is none, and
		/// UpdateForm then disables printing.
		/// </summary>
		private string template;
		#endregion


		#region Constructor
		public FormPrint(IFramework framework, IPrintDocumentFactory printDocumentFactory)
		{
			_framework = framework;
			_printDocumentFactory = printDocumentFactory;
			InitializeComponent();
			formSettingsWriter1.Parent = this;
			Helpers.Translate(this);
			HideOnClose = true;
			ShowHint = DockState.DockRight;
			commandManager = framework.CommandManager;
			dataSourceManager = framework.DataSourceManager;
			preferencesManager = framework.PreferencesManager;

			// Subscribes to the document that is current at construction. Every handler only
			// refreshes the controls through UpdateForm.
			var document = commandManager.Document;
			document.SelectedVectorLayerChanged += SelectedVectorLayerChanged;
			document.SelectionChanged += SelectionChanged;
			document.VisualizationAdded += VisualizationAdded;

			// The template is still null here, so the form starts with the no-template message and
			// printing disabled.
			UpdateForm();
		}
		#endregion

		#region Event handlers
		void VisualizationAdded(object sender, VisualizationEventArgs e)
		{
			UpdateForm();
		}

		private void SelectionChanged(object sender, SelectionEventArgs e)
		{
			UpdateForm();
		}

		private void SelectedVectorLayerChanged(object sender, EventArgs e)
		{
			UpdateForm();
		}

		private void UpdateForm()
		{
			// Events may be raised on another thread. The call is posted asynchronously to the UI
			// thread and returns, so the rest always runs on the thread that owns the controls.
			if (InvokeRequired)
			{
				Action updateControl = UpdateForm;
				BeginInvoke(updateControl);
				return;
			}

			// Without a template, only the drop-down is disabled. Its items keep their last state
			// but cannot be reached.
			if (string.IsNullOrEmpty(template))
			{
				lblInfo.Text = MSG_NoSelectedRst;
				btnPrint.Enabled = false;
				return;
			}

			var layer = commandManager.Document.SelectedVectorLayer;

			if (layer == null)
			{
				lblInfo.Text = MSG_NoSelectedLayer;
				btnPrintSelectedEntities.Enabled = btnPrintCurrentView.Enabled = false;
			} 
			else
			{
				lblInfo.Text = MSG_ElementsToPrint + " " + layer.Selection.Count;
				btnPrintSelectedEntities.Enabled = layer.Selection.Count > 0;
			}
			
			// Current-view printing depends only on a selected visualization and overrides the
			// false set above when there is no layer. For example, with no layer but a
			// visualization, lblInfo shows the no-layer message while Print stays enabled.
			btnPrintCurrentView.Enabled = (commandManager.Document.SelectedVisualization!=null);

			btnPrint.Enabled = btnPrintCurrentView.Enabled || btnPrintSelectedEntities.Enabled;

		}

		private void btnOpenRst_Click(object sender, EventArgs e)
		{
			using (OpenFileDialog dialogout = new OpenFileDialog()
			                             	{
													 Title = MSG_SelectRst,
			                             		Filter = TemplateExtensionsFilter,
			                             	})
			{
				// Cancelling the dialog leaves fileName empty, so the current template stays as it
				// was.
				string fileName = string.Empty;
                if (dialogout.ShowDialog() == DialogResult.OK) 
				{
			        fileName = dialogout.FileName;
			    }

				if (string.IsNullOrEmpty(fileName))
					return;

				SetTemplate(fileName);
			}
		}
		#endregion

		/// <summary>
		/// Disposes the preview image before detaching it, then refreshes so that printing is
		/// disabled.
		/// </summary>
		public void Reset()
		{
			template = null;
			Text = MSG_Title;
			var im = pictureBox.Image;
			if (im!=null)
			{
				im.Dispose();
				pictureBox.Image = null;
			}
			UpdateForm();
		}

		public void SetTemplate(string templatePath)
		{
			// Expansion comes first, so the extension check, the thumbnail load and the stored
			// path all use the expanded form.
			templatePath = Environment.ExpandEnvironmentVariables(templatePath);

			string ext = Path.GetExtension(templatePath);
			if(!TemplateExtensions.Contains(ext, StringComparer.CurrentCultureIgnoreCase))
				throw new ApplicationException(string.Format(MSG_UnknownTemplateExtension, templatePath));
			
			// Any failure while loading pages or the thumbnail is rethrown with the path. The
			// template, title and buttons stay unchanged because their assignments come after the
			// try.
			try
			{
				IPrintDocument printDoc = _printDocumentFactory.CreatePrintDocument();

				printDoc.AddPages(templatePath);
				// A Thumbnail that is not an Image gives null, which clears the preview.
				var im = printDoc.Thumbnail as Image;

				if (pictureBox.Image != null) pictureBox.Image.Dispose();
				pictureBox.Image = im;
			}
			catch (Exception exc)
			{
				throw new ApplicationException(string.Format(MSG_SetTemplateFailed, templatePath), exc);
			}
			template = templatePath;
			Text = templatePath;
			UpdateForm();
		}

		private void btnPrintSelectedEntities_Click(object sender, EventArgs e)
		{
			try
			{
				using (FormProgress formProgress = new FormProgress())
				{
					// Temp files from earlier runs are deleted before a new document is built.
					// Disposing the form deletes them too.
					_printDocumentFactory.DeleteTempFiles();
					var printDoc = CreatePrintDocument(formProgress);
					// Null means the run was cancelled or there was nothing printable, so no file
					// is opened.
					if (printDoc==null)
						return;

					Process.Start(printDoc.PdfFile);
				}
			}
			catch (Exception exc)
			{
				// Errors go to the shared handler instead of leaving the event handler.
				ExceptionHandler.HandleException(exc);
			}
		}

		private void btnPrintCurrentView_Click(object sender, EventArgs e)
		{
			try
			{
				using (FormProgress formProgress = new FormProgress())
				{
					_printDocumentFactory.DeleteTempFiles();
					var printDoc = CreatePrintDocumentOnBox(formProgress);
					if (printDoc == null)
						return;

					Process.Start(printDoc.PdfFile);
				}
			}
			catch (Exception exc)
			{
				ExceptionHandler.HandleException(exc);
			}
		}

		/// <summary>
		/// Appends the template's pages once for each selected entity whose shape is not empty, in
		/// selection order.
		/// </summary>
		IPrintDocument CreatePrintDocument(FormProgress formProgress)
		{
			VectorLayer layer = commandManager.Document.SelectedVectorLayer;
			if (layer.Selection.Count==0)
				return null;

			// Entities with empty shapes are dropped, because each view is framed on the entity's
			// box. For example, 3 selected with 1 empty gives 2 page sets and progress "of 2".
			var selectedEntities = layer.Selection.GetEntities().Where(entity => entity.Shape.IsEmpty == false).ToList();
			if (selectedEntities.Count == 0)
			{
				Util.ErrorMsg(MSG_AllSelectedGeometriesAreEmpty);
				return null;
			}

			IDataSourceQuery ids = dataSourceManager.GetQuery(layer, true);
			IPrintDocument printDoc = _printDocumentFactory.CreatePrintDocument();

			formProgress.Text = MSG_GeneratingReport;
			formProgress.SendMessage(MSG_ProcessingEntity);
			formProgress.Show();
			int i = 0;
			foreach (var entity in selectedEntities)
			{
				// The counter is pre-incremented, so the messages run from 1 to Count.
				// Cancellation is checked before each entity, and a cancel returns null,
				// discarding the partly built document.
				string message = MSG_ProcessingEntity + " " + ++i + " de " + selectedEntities.Count;
				formProgress.SendMessage(message);
				if (formProgress.Cancelled)
					return null;

				printDoc.AddPages(template);
				var row = ids.GetValues(layer.Metadata, entity);

				// One dynamic object is built per row returned for the entity. Each is bound to
				// the query's data source, carries the document's tables, and all are inserted
				// under the name "Data".
				var entityData = new List<DataSourceDynamicObject>();
				foreach (var dataSourceRow in row)
				{
					var data = new DataSourceDynamicObject(commandManager.Document, new[] { ids.DataSource });
					data.AddRow(layer, ids, dataSourceRow);
					data.AddTables(dataSourceManager);
					entityData.Add(data);
				}

				printDoc.InsertData("Data", entityData);
				
				var pref = preferencesManager.Preferences.Appearance.Printer.LayerHighlight;
				// Highlights are reset for each entity, so only the current entity is highlighted
				// in its views.
				printDoc.MapPainter.ClearHighlightItems();
				printDoc.MapPainter.AddHighlightItems(layer, new[]{entity} ,pref);
				foreach (string view in printDoc.Views)
				{
					int datum = printDoc.Datum(view);
					string viewCfg = printDoc.ViewCfg(view);

		            VisualizationSettings settings;

					// A view's own configuration file is used only when the screen-settings box is
					// unchecked and the file exists. Otherwise the selected visualization's
					// settings apply.
					if (chkScreenVisulization.Checked == false && !string.IsNullOrEmpty(viewCfg) && File.Exists(viewCfg))
					{
						var vis1 = new Visualization(_framework.CommandManager.Document, _framework.GeoTrfFactory, _framework.XmlSerializationFactory, _framework.Resolver);
						vis1.Load(viewCfg);
						settings = vis1.GetSettings();

					}
					else
					{
						settings = commandManager.Document.SelectedVisualization.GetSettings();
					}

                    // Each view is framed on the entity's bounding box in the shape's SRID, using
                    // the datum the template gives for that view.
                    printDoc.InsertView(view, new BoxEntity(entity.Shape.SRID , entity.Shape.Box), settings, datum);
					
				}

			}
			// The document is closed before it is returned, and the caller then opens its PdfFile.
			printDoc.Close();
			return printDoc;
		}

		/// <summary>
		/// Prints the template once, with every view framed on the selected visualization's current
		/// extent and no highlighted entities.
		/// </summary>
		IPrintDocument CreatePrintDocumentOnBox(FormProgress formProgress)
		{
			Visualization mainVisualization = commandManager.Document.SelectedVisualization;
			if (mainVisualization == null)
			{
				Util.ErrorMsg(MSG_NoSelectedView);
				return null;
			}
			BoxEntity mainVisualizationBoxExtension = mainVisualization.CurrentExtension;
			if (mainVisualizationBoxExtension == null)
			{
				Util.ErrorMsg(MSG_NoExtension);
				return null;
			}
			
			IPrintDocument printDoc = _printDocumentFactory.CreatePrintDocument();

			formProgress.Text = MSG_GeneratingReport;
			formProgress.SendMessage(MSG_ProcessingExtension);
			formProgress.Show();
			// Pumps pending messages so the progress form paints before the blocking work starts.
			// This path never checks for cancellation.
			Application.DoEvents();

			printDoc.AddPages(template);

			//Quitamos los mapas resaltados anteriores
			printDoc.MapPainter.ClearHighlightItems();

			foreach (string view in printDoc.Views)
			{
				int datum = printDoc.Datum(view);
				string viewCfg = printDoc.ViewCfg(view);

				VisualizationSettings settings;

				// Follows the same rule as the per-entity path: the view's configuration file is
				// used only when the box is unchecked and the file exists.
				if (chkScreenVisulization.Checked == false && !string.IsNullOrEmpty(viewCfg) && File.Exists(viewCfg))
				{
					var vis1 = new Visualization(_framework.CommandManager.Document, _framework.GeoTrfFactory, _framework.XmlSerializationFactory, _framework.Resolver);
					vis1.Load(viewCfg);
					settings = vis1.GetSettings();

				}
				else
				{
					settings = commandManager.Document.SelectedVisualization.GetSettings();
				}
				printDoc.InsertView(view, mainVisualizationBoxExtension, settings, datum);
			}
			
			printDoc.Close();
			return printDoc;
		}
	}
}
