/*
 * Shows a docked search panel that builds one input field per searchable column of the active
 * vector layer, gathers the typed values into a filter keyed by column name, and runs the layer's
 * geometry lookup on a background thread. SetActiveLayer rebuilds the fields and must run before
 * any search can start. Entered values are kept in a shared sorted list that outlives each
 * rebuild, so fields are refilled when the panel is rebuilt. Validation converts each value to its
 * column type, and a changed code-list value refills the dependent combos. DataSearcher owns one
 * running search; pressing Search again while it runs cancels it instead of starting another.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.DinaMap.Data;
using ZenlaVo.Common.Types.Interfaces;
using System.Threading;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.View
{
	public class FormDockedSearch : WinControls.DockedForm
	{
		private readonly Document document;
		private readonly IDataSourceManager dataSourceManager;
		private readonly INotification notification;
		private readonly IStatusMessage statusMessage;
		private readonly IGeoTrfFactory geoTrfFactory;
		/// <summary>
		/// Last valid entry per column name, matched ignoring case under the current culture. It is
		/// read when fields are refilled after a rebuild and when code-list combos are filtered.
		/// Empty entries are removed rather than stored.
		/// </summary>
		private readonly SortedList<string, string> values;
		private VectorLayer layer;
		/// <summary>
		/// The running or most recently finished search; null before the first search and right
		/// after a cancel.
		/// </summary>
		private DataSearcher searcher;

		/// <summary>
		/// When set, SetActiveLayer searches this layer instead of the document's selected vector
		/// layer.
		/// </summary>
		internal static VectorLayer CommandLayer = null;

		private static readonly string MSG_Layer = "Capa";
		private static readonly string MSG_ThereIsNoActiveLayer = "No hay capa activa";
		private static readonly string MSG_ThereIsNoAttributes = "No hay atributos para buscar";
		private static readonly string MSG_ThereIsNoFilter = "No se ha especificado un criterio de búsqueda";
		private static readonly string MSG_Search = "Buscar";
		private static readonly string MSG_Searching = "Buscando ...";
		private static readonly string MSG_Cancel = "Cancelar";
		private static readonly string MSG_SearchCancelled = "Búsqueda cancelada";
		private static readonly string MSG_GeometriesFound = "geometrías encontradas";

		static FormDockedSearch()
		{
			Helpers.TranslateMessages<FormDockedSearch>();
		}

		public FormDockedSearch(Document document, IDataSourceManager dataSourceManager, INotification notification, IStatusMessage statusMessage, IGeoTrfFactory geoTrfFactory)
		{
			InitializeComponent();
			// Lets OnKeyDown see Return while a field has focus.
			KeyPreview = true;

			Helpers.Translate(this);

			this.document = document;
			this.dataSourceManager = dataSourceManager;
			this.notification = notification;
			this.statusMessage = statusMessage;
			this.geoTrfFactory = geoTrfFactory;
			this.labelHead.Text = string.Empty;
			this.values = new SortedList<string, string>(StringComparer.CurrentCultureIgnoreCase);

			this.buttonClear.Click += delegate { Clear(); };
			this.buttonSearch.Click += delegate { Search(); };
		}

		/// <summary>
		/// Null when there is no layer or the layer has no metadata.
		/// </summary>
		public IDataSourceQuery Query { get; private set; }

		public void SetActiveLayer()
		{
			// Calls from another thread are queued onto the UI thread and return at once, so the
			// rebuild happens later.
			if (InvokeRequired)
			{
				Action action = new Action(this.SetActiveLayer);
				BeginInvoke(action);
				return;
			}

			// Handlers are detached before the controls are removed, so discarded fields no longer
			// run validation.
			foreach (Control control in panelSearch.Controls)
			{
				if (control is TextBox || control is ComboBox)
				{
					control.Validating -= new CancelEventHandler(control_Validating);
				}
			}
			panelSearch.Controls.Clear();

			this.layer = CommandLayer ?? document.SelectedVectorLayer;
			if (this.layer == null || this.layer.Metadata == null)
			{
				this.Query = null;
				this.labelHead.Text = MSG_ThereIsNoActiveLayer;
				this.buttonSearch.Enabled = false;
				return;
			}
			this.Query = this.dataSourceManager.GetQuery(this.layer, true);
			this.labelHead.Text = MSG_Layer + " " + this.layer.LayerName;

			// Layout example: a 415 px panel gives width 390, fields start at x 104 and are 286 px
			// wide; labels take 100 px at x 0, and rows step 25 px from y 10.
			int width = panelSearch.Width - 25;
			int xLabelTextBox = 0;
			int widthLabel = 100;
			int xTextBox = xLabelTextBox + widthLabel + 4;
			int widthTextBox = width - xTextBox;
			int yPos = 10;
			int tabIndex = 0;

			foreach (DataSourceColumn column in this.Query.Columns)
			{
				// Columns from other tables in the query are skipped, so only this layer's own
				// attributes get fields.
				if (column.Searchable && IsColumnFromLayer(column))
				{
					// Creamos la etiqueta
					Label label = new Label() { Text = column.Caption, Left = xLabelTextBox, Top = yPos, Width = widthLabel, TextAlign = System.Drawing.ContentAlignment.MiddleRight, AutoEllipsis = true };

					// Creamos el control
					Control control;
					ControlInfo controlInfo = new ControlInfo(this.document, column);

					// Columns with a code list get an editable combo whose items are filtered by
					// the values already entered.
					if (controlInfo.CodeList != null)
					{
						ComboBox combo = new ComboBox()
						{
							DropDownStyle = ComboBoxStyle.DropDown,
							MaxDropDownItems = 16,
							ValueMember = "Code",
							DisplayMember = "Text",
						};
						combo.SelectedIndexChanged += new EventHandler(combo_SelectedIndexChanged);
						var items = controlInfo.GetCodeListValues(this.values);
						if (items != null)
						{
							combo.Items.AddRange(items.ToArray());
						}
						control = combo;
					}
					else
					{
						TextBox textBox = new TextBox();
						textBox.Enter += delegate(object sender, EventArgs args)
						{
							textBox.SelectAll();
						};
						control = textBox;
					}
					control.Left = xTextBox;
					control.Top = yPos;
					control.Width = widthTextBox;
					control.TabIndex = tabIndex++;
					control.Tag = controlInfo;
					control.Validating += new CancelEventHandler(control_Validating);

					// Restores the value entered for the same column name before the rebuild.
					string value;
					if (this.values.TryGetValue(column.Name, out value))
					{
						if (control is TextBox)
						{
							control.Text = value;
						}
						else if (control is ComboBox)
						{
							SetComboValue((ComboBox)control, value);
						}
					}

					panelSearch.Controls.Add(label);
					panelSearch.Controls.Add(control);

					yPos += 25;
				}
			}

			// Only the fields are anchored right, so they stretch with the panel while labels keep
			// their width.
			foreach (Control control in panelSearch.Controls)
			{
				if (control is TextBox || control is ComboBox)
				{
					control.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
				}
			}

			// No controls here means no searchable column of this layer was found.
			if (panelSearch.Controls.Count == 0)
			{
				Label label = new Label() { AutoSize = true, Text = MSG_ThereIsNoAttributes, Left = xLabelTextBox, Top = yPos, TextAlign = System.Drawing.ContentAlignment.MiddleRight, AutoEllipsis = true };
				panelSearch.Controls.Add(label);
				this.buttonSearch.Enabled = false;
				this.buttonClear.Enabled = false;
			}
			else
			{
				this.buttonSearch.Enabled = true;
				this.buttonClear.Enabled = true;
				// Each row adds its label before its field, so index 1 is the first field.
				panelSearch.Controls[1].Focus(); // El primer control suele ser la etiqueta
			}
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			// Return acts like the Search button, including cancelling a running search;
			// suppressing the key keeps it from reaching the focused field.
			if (e.KeyData == Keys.Return && buttonSearch.Enabled)
			{
				e.Handled = true;
				e.SuppressKeyPress = true;
				Search();
			}
		}

		/// <summary>
		/// Cancelling keeps focus in a field that fails conversion; IsValid has already set the
		/// error icon.
		/// </summary>
		private void control_Validating(object sender, CancelEventArgs e)
		{
			var control = (Control)sender;
			if (!IsValid(control))
			{
				e.Cancel = true;
				return;
			}
			this.errorProvider.SetError(control, string.Empty);
		}

		/// <summary>
		/// Validates on each selection so dependent combos refresh without leaving the field; the
		/// result is ignored here.
		/// </summary>
		private void combo_SelectedIndexChanged(object sender, EventArgs e)
		{
			var control = (Control)sender;
			this.IsValid(control);
		}

		/// <summary>
		/// Returns true for empty input after removing the column's entry. Otherwise it tries to
		/// convert the text to the column type; for an Int32 column, "12a" throws, the message goes
		/// to the error icon, the result is false, and values is left unchanged. A valid value that
		/// differs from the stored one is saved, and dependent combos are refilled.
		/// </summary>
		private bool IsValid(Control control)
		{
			try
			{
				ControlInfo controlInfo = (ControlInfo)control.Tag;
				DataSourceColumn column = controlInfo.Column;
				string value = GetControlValue(control);
				if (string.IsNullOrEmpty(value))
				{
					this.values.Remove(column.Name);
					return true;
				}
				if (!string.IsNullOrEmpty(column.TypeName))
				{
					Type type = Helpers.GetType(column.TypeName);
					if (type != null && type != typeof(string))
					{
						Convert.ChangeType(value, type);
					}
				}
				string oldValue;
				this.values.TryGetValue(column.Name, out oldValue);
				// Only a real change triggers the refill, so revalidating the same value does not
				// reset the other combos.
				if (oldValue != value)
				{
					this.values[column.Name] = value;
					this.UpdateCombos(control, controlInfo);
				}
				return true;
			}
			catch (Exception exc)
			{
				this.errorProvider.SetError(control, exc.Message);
				return false;
			}
		}

		/// <summary>
		/// Runs only when the changed field has a code list. Every other combo whose code list has
		/// filter codes loses its selection and text and is refilled from the updated values.
		/// </summary>
		private void UpdateCombos(Control control, ControlInfo controlInfo)
		{
			if (controlInfo.CodeList == null)
			{
				return;
			}
			foreach (Control c in this.panelSearch.Controls)
			{
				if (!(c is ComboBox) || (c == control))
				{
					continue;
				}
				ControlInfo ci = (ControlInfo)c.Tag;
				if (ci.CodeList == null || ci.CodeList.FilterCodes == null || ci.CodeList.FilterCodes.Length == 0)
				{
					continue;
				}
				ComboBox combo = (c as ComboBox);
				combo.SelectedIndex = -1;
				combo.Text = string.Empty;
				combo.Items.Clear();
				var items = ci.GetCodeListValues(this.values);
				if (items != null)
				{
					combo.Items.AddRange(items.ToArray());
				}
			}
		}

		/// <summary>
		/// Text boxes give trimmed text. Combos give the selected item's code, or the trimmed typed
		/// text when nothing is selected. Labels give null.
		/// </summary>
		private static string GetControlValue(Control control)
		{
			if (control is TextBox)
			{
				return control.Text.Trim();
			}
			if (control is ComboBox)
			{
				var item = (CodeData)((ComboBox)control).SelectedItem;
				if (item == null)
				{
					return control.Text.Trim();
				}
				return item.Code;
			}
			return null;
		}

		/// <summary>
		/// If no item's code matches, the combo stays unselected and the saved value is not shown.
		/// </summary>
		private static void SetComboValue(ComboBox comboBox, string value)
		{
			foreach (var item in comboBox.Items)
			{
				var code = (CodeData)item;
				if (Helpers.Compare(code.Code, value, true) == 0)
				{
					comboBox.SelectedItem = code;
					return;
				}
			}
		}

		/// <summary>
		/// Values are emptied first so refilled combos get lists not narrowed by old entries; focus
		/// then moves to the first field.
		/// </summary>
		private void Clear()
		{
			this.values.Clear();
			if (this.panelSearch.Controls.Count == 0)
			{
				return;
			}
			Control focusControl = null;
			foreach (Control control in this.panelSearch.Controls)
			{
				if (control is TextBox)
				{
					((TextBox)control).Text = string.Empty;
					this.errorProvider.SetError(control, string.Empty);
					if (focusControl == null)
					{
						focusControl = control;
					}
				}
				else if (control is ComboBox)
				{
					ComboBox combo = (control as ComboBox);
					combo.SelectedIndex = -1;
					combo.Text = string.Empty;
					combo.Items.Clear();
					this.errorProvider.SetError(control, string.Empty);
					ControlInfo controlInfo = (ControlInfo)control.Tag;
					if (controlInfo.CodeList != null)
					{
						var items = controlInfo.GetCodeListValues(this.values);
						if (items != null)
						{
							combo.Items.AddRange(items.ToArray());
						}
					}
					if (focusControl == null)
					{
						focusControl = control;
					}
				}
			}
			ActiveControl = focusControl;
		}

		/// <summary>
		/// Checking Finished decides between cancelling and replacing: a finished searcher is
		/// dropped and a new search starts below.
		/// </summary>
		private void Search()
		{
			// A running search is cancelled and no new search is started.
			if (searcher != null)
			{
				bool running = !searcher.Finished;
				if (running)
				{
					searcher.Cancel();
				}
				searcher = null;
				if (running)
				{
					return;
				}
			}
			// Comprobamos si el control activo es válido
			if (ActiveControl is TextBox || ActiveControl is ComboBox)
			{
				if (!IsValid(ActiveControl))
				{
					return;
				}
			}

			// The filter is read from the fields on screen, not from values.
			var dic = this.BuildFilter();
			if (dic.Count == 0)
			{
				statusMessage.SendMessage(MSG_ThereIsNoFilter);
				return;
			}
			// The constructor starts the background thread at once.
			searcher = new DataSearcher(layer, dic, this.buttonSearch, this.notification, this.statusMessage, this.geoTrfFactory);
		}

		/// <summary>
		/// Labels yield null and are skipped. Values are normalised by type, so " 007" in an Int32
		/// field becomes "7". A field that fails conversion is flagged and left out rather than
		/// stopping the search.
		/// </summary>
		private Dictionary<string, string> BuildFilter()
		{
			var result = new Dictionary<string, string>();
			foreach (Control control in panelSearch.Controls)
			{
				string value = GetStrValue(control);
				if (!string.IsNullOrEmpty(value))
				{
					DataSourceColumn column = ((ControlInfo)control.Tag).Column;
					if (this.IsColumnFromLayer(column))
					{
						result.Add(column.Name, value);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Las consultas se hacen sobre todas las capas del fichero DDM, pero solo nos interesan las consultas a la capa activa.
		/// Esto quiere decir que se visualizan todos los control asociados a la consulta, derivados de las tablas principal, reunidas,
		/// relacionadas, etc. No obstante, solo permitimos buscar en los controles que corresponden a la capa.
		/// Esta lógica está basada en los atributos SearchTable y SearchName del fichero DDM, es decir, nada nos obliga a hacerlo así,
		/// pero si lo hacemos de otra manera, la capa y las consultas generadas, podrían dejar de ser compatibles con DinaCom.
		/// </summary>
		private bool IsColumnFromLayer(DataSourceColumn column)
		{
			// A column belongs to the layer when its table matches either the layer name or its
			// internal name.
			return Helpers.Compare(column.TableName, this.layer.LayerName, true) == 0 ||
				   Helpers.Compare(column.TableName, this.layer.InternalName, true) == 0;
		}

		/// <summary>
		/// Returns null, not an exception, on a failed conversion, and sets the field's error icon.
		/// </summary>
		private string GetStrValue(Control control)
		{
			string strValue = GetControlValue(control);
			if (string.IsNullOrEmpty(strValue))
			{
				return strValue;
			}
			try
			{
				DataSourceColumn column = ((ControlInfo)control.Tag).Column;
				if (!string.IsNullOrEmpty(column.TypeName))
				{
					Type type = Helpers.GetType(column.TypeName);
					if (type != null && type != typeof(string))
					{
						return (Convert.ChangeType(strValue, type)).ToString();
					}
				}
				return strValue;
			}
			catch (Exception exc)
			{
				errorProvider.SetError(control, exc.Message);
				return null;
			}
		}

		#region Windows Form Designer generated code
		private System.ComponentModel.IContainer components;
		private ToolStrip toolStrip;
		private Panel panel1;
		private ToolStripButton buttonSearch;
		private ToolStripButton buttonClear;
		private WinControls.RoundedPanel panelSearch;
		private ErrorProvider errorProvider;
		private ToolStripLabel labelHead;

		protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormDockedSearch));
            this.toolStrip = new System.Windows.Forms.ToolStrip();
            this.buttonClear = new System.Windows.Forms.ToolStripButton();
            this.buttonSearch = new System.Windows.Forms.ToolStripButton();
            this.labelHead = new System.Windows.Forms.ToolStripLabel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panelSearch = new ZenlaVo.Common.WinControls.RoundedPanel();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.toolStrip.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // toolStrip
            // 
            this.toolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.buttonClear,
            this.buttonSearch,
            this.labelHead});
            this.toolStrip.Location = new System.Drawing.Point(0, 0);
            this.toolStrip.Name = "toolStrip";
            this.toolStrip.Size = new System.Drawing.Size(423, 25);
            this.toolStrip.TabIndex = 3;
            this.toolStrip.Text = "toolStrip";
            // 
            // buttonClear
            // 
            this.buttonClear.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.buttonClear.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.buttonClear.Enabled = false;
            this.buttonClear.Image = global::ZenlaVo.Common.DinaMap.WinForms.Commands.View.Properties.Resources._095;
            this.buttonClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.buttonClear.Margin = new System.Windows.Forms.Padding(4, 1, 0, 2);
            this.buttonClear.Name = "buttonClear";
            this.buttonClear.Size = new System.Drawing.Size(23, 22);
            this.buttonClear.Text = "Borra los valores";
            this.buttonClear.ToolTipText = "Borra los valores escritos";
            // 
            // buttonSearch
            // 
            this.buttonSearch.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.buttonSearch.Enabled = false;
            this.buttonSearch.Image = global::ZenlaVo.Common.DinaMap.WinForms.Commands.View.Properties.Resources.find;
            this.buttonSearch.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.buttonSearch.Margin = new System.Windows.Forms.Padding(0, 1, 4, 2);
            this.buttonSearch.Name = "buttonSearch";
            this.buttonSearch.Size = new System.Drawing.Size(62, 22);
            this.buttonSearch.Text = "&Buscar";
            // 
            // labelHead
            // 
            this.labelHead.Name = "labelHead";
            this.labelHead.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.labelHead.Size = new System.Drawing.Size(45, 22);
            this.labelHead.Text = "Capa: -";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.panelSearch);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 25);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new System.Windows.Forms.Padding(4);
            this.panel1.Size = new System.Drawing.Size(423, 536);
            this.panel1.TabIndex = 5;
            // 
            // panelSearch
            // 
            this.panelSearch.AutoScroll = true;
            this.panelSearch.BorderColor = System.Drawing.Color.Gainsboro;
            this.panelSearch.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelSearch.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelSearch.Location = new System.Drawing.Point(4, 4);
            this.panelSearch.Name = "panelSearch";
            this.panelSearch.Size = new System.Drawing.Size(415, 528);
            this.panelSearch.TabIndex = 6;
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // FormDockedSearch
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(423, 561);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.toolStrip);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.HideOnClose = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(100, 100);
            this.Name = "FormDockedSearch";
            this.ShowHint = WeifenLuo.WinFormsUI.Docking.DockState.DockLeft;
            this.TabText = "Búsqueda de entidades geométricas";
            this.Text = "Búsqueda de entidades geométricas";
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

		/// <summary>
		/// Runs one search per instance on a background thread and reports through the
		/// notification, the status bar and the button text.
		/// </summary>
		private class DataSearcher
		{
			private readonly VectorLayer layer;
			private readonly Dictionary<string, string> dic;
			private readonly ToolStripButton buttonSearch;
			private readonly INotification notification;
			private readonly IStatusMessage statusMessage;
			private readonly IGeoTrfFactory geoTrfFactory;
			/// <summary>
			/// Flags are ints holding 0 or 1 so they can be set with Interlocked.Exchange.
			/// </summary>
			private int cancelled = 0;
			private int finished = 0;
			NotificationRegion notif;

			public DataSearcher(VectorLayer layer, Dictionary<string, string> dic, ToolStripButton buttonSearch, INotification notification, IStatusMessage statusMessage, IGeoTrfFactory geoTrfFactory)
			{
				this.layer = layer;
				this.dic = dic;
				this.buttonSearch = buttonSearch;
				this.notification = notification;
				this.statusMessage = statusMessage;
				this.geoTrfFactory = geoTrfFactory;
				Helpers.BeginThread(this.Search);
			}

			/// <summary>
			/// Set only in the finally block of Search, so it becomes true after success, cancel or
			/// an exception.
			/// </summary>
			public bool Finished
			{
				get { return finished == 1; }
			}

			private bool Cancelled
			{
				get { return cancelled == 1; }
				set { Interlocked.Exchange(ref cancelled, value ? 1 : 0); }
			}

			/// <summary>
			/// Marks the search as cancelled and resets the UI at once. The lookup itself keeps
			/// running, and its result is dropped when it returns.
			/// </summary>
			public void Cancel()
			{
				if (!this.Cancelled)
				{
					this.Cancelled = true;
					this.DisposeNotif();
					Util.SetText(this.buttonSearch, MSG_Search);
					this.statusMessage.SendMessage(MSG_SearchCancelled);
				}
			}

			private void Search()
			{
				try
				{
					DisposeNotif();
					this.notif = notification.Begin(MSG_Searching);
					Util.SetText(this.buttonSearch, MSG_Cancel);
					statusMessage.SendMessage(MSG_Searching);
					// Blocks this thread until the layer returns geometries in the document's
					// SRID.
					var geometries = this.layer.GetGeometries(this.dic, layer.Document.SRID);
					// Checked after the lookup, so a cancelled search neither reports a count nor
					// changes the selection.
					if (Cancelled)
					{
						return;
					}
					// A null result counts as zero found; "N0" formats 1234 with the culture's
					// group separator.
					int geometriesFound = geometries == null ? 0 : geometries.Count;
					statusMessage.SendMessage(geometriesFound.ToString("N0") + " " + MSG_GeometriesFound);
					if (geometries != null)
					{
						// Centres the selected visualization on the found geometries, then adds
						// them to the layer's selection.
						ViewOperations.CenterSelection.Execute(this.layer.Document.SelectedVisualization, this.layer, geometries, geoTrfFactory);
						this.layer.Selection.AddRange(geometries, true);
					}
					return;
				}
				catch (Exception exc)
				{
					// Exceptions are logged and not rethrown; the finally block still resets the
					// UI.
					ExceptionHandler.LogException(exc);
				}
				finally
				{
					DisposeNotif();
					Util.SetText(this.buttonSearch, MSG_Search);
					// Set last, so Finished turns true only after the notification is gone and the
					// button text is reset.
					Interlocked.Exchange(ref finished, 1);
				}
			}

			/// <summary>
			/// Called from both the UI thread, through Cancel, and the search thread.
			/// </summary>
			private void DisposeNotif()
			{
				if (this.notif != null)
				{
					this.notif.Dispose();
					this.notif = null;
				}
			}
		}
	}
}
