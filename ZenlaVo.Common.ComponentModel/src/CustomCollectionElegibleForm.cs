/*
 * Lets the user check, reorder and edit the items of an IElegibleCollection assigned through
 * Sender. Setting Sender refreshes the collection's eligible items, shows a clone of each as a
 * checkable list row whose Tag holds the clone, and checks the rows that the collection's
 * SelectedItems contains. The property grid edits the Tags of the selected rows, the arrow buttons
 * move rows through SwapItems, and column clicks sort through ListViewItemComparer. Only OK writes
 * back: every row in display order goes into ElegibleItems and the checked rows go into
 * SelectedItems. An optional panel shows a bitmap that the sender renders for the selected rows.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.ComponentModel
{
   /// <summary>
   /// Formulario para seleccionar y ordenar los items elegibles de una colección
   /// </summary>
   public class CustomCollectionElegibleForm : System.Windows.Forms.Form
   {
      private System.Windows.Forms.Panel pan_ButtonsPan;
      private System.Windows.Forms.Button btn_OK;
      private System.Windows.Forms.Button btn_Cancel;
      /// <summary>
      /// Required designer variable.
      /// </summary>
      private System.ComponentModel.IContainer components = null;
      private System.Windows.Forms.Button show_btn;
      private System.Windows.Forms.Panel pan_PropGridPan;
      private System.Windows.Forms.SplitContainer splitContainer1;
      private System.Windows.Forms.ListView lvItems;
      private System.Windows.Forms.ColumnHeader columnHeader1;
      private System.Windows.Forms.ColumnHeader columnHeader2;
      private System.Windows.Forms.ColumnHeader columnHeader3;
      private System.Windows.Forms.Panel panel2;
      private System.Windows.Forms.Button buttonAdd;
      private System.Windows.Forms.Button btn_Up;
      private System.Windows.Forms.Button buttonDelete;
      private System.Windows.Forms.Button buttonDown;
      private System.Windows.Forms.Panel ecwViewPan;
      private System.Windows.Forms.PictureBox ecwViewPicture;
      private System.Windows.Forms.Panel panel3;
      private System.Windows.Forms.Button closeEcwView_btn;
      private System.Windows.Forms.Button refreshEcwView_btn;
      private System.Windows.Forms.PropertyGrid propGrid;
      public System.Windows.Forms.Panel pan_MainPan;
      private System.Windows.Forms.ToolTip toolTip1;
      /// <summary>
      /// True while an arrow button is moving rows, so the selection changes that SwapItems causes
      /// do not reload the property grid.
      /// </summary>
      private bool swapping = false;
      /// <summary>
      /// The collection being edited; it is expected to implement IElegibleCollection, and the
      /// image view also needs a GetBitmap method on it.
      /// </summary>
      private object oSender = null;

      /// <summary>
      /// Builds the layout: the list with its move buttons on the left and, on the right, the
      /// property grid overlaid by the image panel. Despite their names, buttonAdd runs
      /// OnBtnTopClick and buttonDelete runs OnBtnBottomClick.
      /// </summary>
      private void InitializeComponent()
      {
         this.components = new System.ComponentModel.Container();
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CustomCollectionElegibleForm));
         this.pan_ButtonsPan = new System.Windows.Forms.Panel();
         this.show_btn = new System.Windows.Forms.Button();
         this.btn_Cancel = new System.Windows.Forms.Button();
         this.btn_OK = new System.Windows.Forms.Button();
         this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
         this.pan_PropGridPan = new System.Windows.Forms.Panel();
         this.ecwViewPan = new System.Windows.Forms.Panel();
         this.ecwViewPicture = new System.Windows.Forms.PictureBox();
         this.panel3 = new System.Windows.Forms.Panel();
         this.closeEcwView_btn = new System.Windows.Forms.Button();
         this.refreshEcwView_btn = new System.Windows.Forms.Button();
         this.propGrid = new System.Windows.Forms.PropertyGrid();
         this.splitContainer1 = new System.Windows.Forms.SplitContainer();
         this.lvItems = new System.Windows.Forms.ListView();
         this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
         this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
         this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
         this.panel2 = new System.Windows.Forms.Panel();
         this.buttonAdd = new System.Windows.Forms.Button();
         this.btn_Up = new System.Windows.Forms.Button();
         this.buttonDelete = new System.Windows.Forms.Button();
         this.buttonDown = new System.Windows.Forms.Button();
         this.pan_MainPan = new System.Windows.Forms.Panel();
         this.pan_ButtonsPan.SuspendLayout();
         this.pan_PropGridPan.SuspendLayout();
         this.ecwViewPan.SuspendLayout();
         ((System.ComponentModel.ISupportInitialize)(this.ecwViewPicture)).BeginInit();
         this.panel3.SuspendLayout();
         ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
         this.splitContainer1.Panel1.SuspendLayout();
         this.splitContainer1.Panel2.SuspendLayout();
         this.splitContainer1.SuspendLayout();
         this.panel2.SuspendLayout();
         this.pan_MainPan.SuspendLayout();
         this.SuspendLayout();
         // 
         // pan_ButtonsPan
         // 
         this.pan_ButtonsPan.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
         this.pan_ButtonsPan.Controls.Add(this.show_btn);
         this.pan_ButtonsPan.Controls.Add(this.btn_Cancel);
         this.pan_ButtonsPan.Controls.Add(this.btn_OK);
         this.pan_ButtonsPan.Dock = System.Windows.Forms.DockStyle.Bottom;
         this.pan_ButtonsPan.Location = new System.Drawing.Point(0, 366);
         this.pan_ButtonsPan.Name = "pan_ButtonsPan";
         this.pan_ButtonsPan.Size = new System.Drawing.Size(600, 32);
         this.pan_ButtonsPan.TabIndex = 12;
         // 
         // show_btn
         // 
         this.show_btn.FlatStyle = System.Windows.Forms.FlatStyle.System;
         this.show_btn.ForeColor = System.Drawing.SystemColors.ControlText;
         this.show_btn.Image = ((System.Drawing.Image)(resources.GetObject("show_btn.Image")));
         this.show_btn.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
         this.show_btn.Location = new System.Drawing.Point(36, 1);
         this.show_btn.Name = "show_btn";
         this.show_btn.Size = new System.Drawing.Size(100, 28);
         this.show_btn.TabIndex = 6;
         this.show_btn.Text = "Ver Imágenes";
         this.show_btn.Click += new System.EventHandler(this.OnShowBtnClick);
         // 
         // btn_Cancel
         // 
         this.btn_Cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
         this.btn_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
         this.btn_Cancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
         this.btn_Cancel.ForeColor = System.Drawing.SystemColors.ControlText;
         this.btn_Cancel.Image = ((System.Drawing.Image)(resources.GetObject("btn_Cancel.Image")));
         this.btn_Cancel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
         this.btn_Cancel.Location = new System.Drawing.Point(491, 0);
         this.btn_Cancel.Name = "btn_Cancel";
         this.btn_Cancel.Size = new System.Drawing.Size(100, 30);
         this.btn_Cancel.TabIndex = 2;
         this.btn_Cancel.Text = "Cancelar";
         this.btn_Cancel.Click += new System.EventHandler(this.OnBtnCancelClick);
         // 
         // btn_OK
         // 
         this.btn_OK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
         this.btn_OK.FlatStyle = System.Windows.Forms.FlatStyle.System;
         this.btn_OK.ForeColor = System.Drawing.SystemColors.ControlText;
         this.btn_OK.Image = ((System.Drawing.Image)(resources.GetObject("btn_OK.Image")));
         this.btn_OK.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
         this.btn_OK.Location = new System.Drawing.Point(385, 1);
         this.btn_OK.Name = "btn_OK";
         this.btn_OK.Size = new System.Drawing.Size(100, 28);
         this.btn_OK.TabIndex = 0;
         this.btn_OK.Text = "Aceptar";
         this.btn_OK.Click += new System.EventHandler(this.OnOkClick);
         // 
         // pan_PropGridPan
         // 
         this.pan_PropGridPan.Controls.Add(this.ecwViewPan);
         this.pan_PropGridPan.Controls.Add(this.propGrid);
         this.pan_PropGridPan.Dock = System.Windows.Forms.DockStyle.Fill;
         this.pan_PropGridPan.Location = new System.Drawing.Point(0, 0);
         this.pan_PropGridPan.Name = "pan_PropGridPan";
         this.pan_PropGridPan.Size = new System.Drawing.Size(331, 364);
         this.pan_PropGridPan.TabIndex = 11;
         // 
         // ecwViewPan
         // 
         this.ecwViewPan.Controls.Add(this.ecwViewPicture);
         this.ecwViewPan.Controls.Add(this.panel3);
         this.ecwViewPan.Dock = System.Windows.Forms.DockStyle.Fill;
         this.ecwViewPan.Location = new System.Drawing.Point(0, 0);
         this.ecwViewPan.Name = "ecwViewPan";
         this.ecwViewPan.Size = new System.Drawing.Size(331, 364);
         this.ecwViewPan.TabIndex = 1;
         // 
         // ecwViewPicture
         // 
         this.ecwViewPicture.Dock = System.Windows.Forms.DockStyle.Fill;
         this.ecwViewPicture.Location = new System.Drawing.Point(0, 21);
         this.ecwViewPicture.Name = "ecwViewPicture";
         this.ecwViewPicture.Size = new System.Drawing.Size(331, 343);
         this.ecwViewPicture.TabIndex = 3;
         this.ecwViewPicture.TabStop = false;
         // 
         // panel3
         // 
         this.panel3.Controls.Add(this.closeEcwView_btn);
         this.panel3.Controls.Add(this.refreshEcwView_btn);
         this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
         this.panel3.Location = new System.Drawing.Point(0, 0);
         this.panel3.Name = "panel3";
         this.panel3.Size = new System.Drawing.Size(331, 21);
         this.panel3.TabIndex = 2;
         // 
         // closeEcwView_btn
         // 
         this.closeEcwView_btn.Dock = System.Windows.Forms.DockStyle.Right;
         this.closeEcwView_btn.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
         this.closeEcwView_btn.ForeColor = System.Drawing.Color.Blue;
         this.closeEcwView_btn.Image = ((System.Drawing.Image)(resources.GetObject("closeEcwView_btn.Image")));
         this.closeEcwView_btn.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
         this.closeEcwView_btn.Location = new System.Drawing.Point(304, 0);
         this.closeEcwView_btn.Name = "closeEcwView_btn";
         this.closeEcwView_btn.Size = new System.Drawing.Size(27, 21);
         this.closeEcwView_btn.TabIndex = 3;
         this.closeEcwView_btn.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
         this.closeEcwView_btn.Click += new System.EventHandler(this.OnCloseEcwViewBtnClick);
         // 
         // refreshEcwView_btn
         // 
         this.refreshEcwView_btn.Dock = System.Windows.Forms.DockStyle.Left;
         this.refreshEcwView_btn.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
         this.refreshEcwView_btn.ForeColor = System.Drawing.Color.Blue;
         this.refreshEcwView_btn.Image = ((System.Drawing.Image)(resources.GetObject("refreshEcwView_btn.Image")));
         this.refreshEcwView_btn.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
         this.refreshEcwView_btn.Location = new System.Drawing.Point(0, 0);
         this.refreshEcwView_btn.Name = "refreshEcwView_btn";
         this.refreshEcwView_btn.Size = new System.Drawing.Size(25, 21);
         this.refreshEcwView_btn.TabIndex = 1;
         this.refreshEcwView_btn.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
         this.refreshEcwView_btn.Click += new System.EventHandler(this.OnRefreshEcwViewBtnClick);
         // 
         // propGrid
         // 
         this.propGrid.Dock = System.Windows.Forms.DockStyle.Fill;
         this.propGrid.HelpBackColor = System.Drawing.SystemColors.Info;
         this.propGrid.LineColor = System.Drawing.SystemColors.ScrollBar;
         this.propGrid.Location = new System.Drawing.Point(0, 0);
         this.propGrid.Name = "propGrid";
         this.propGrid.Size = new System.Drawing.Size(331, 364);
         this.propGrid.TabIndex = 0;
         this.propGrid.ToolbarVisible = false;
         this.propGrid.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.OnPropGridPropertyValueChanged);
         // 
         // splitContainer1
         // 
         this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
         this.splitContainer1.Location = new System.Drawing.Point(0, 0);
         this.splitContainer1.Name = "splitContainer1";
         // 
         // splitContainer1.Panel1
         // 
         this.splitContainer1.Panel1.Controls.Add(this.lvItems);
         this.splitContainer1.Panel1.Controls.Add(this.panel2);
         // 
         // splitContainer1.Panel2
         // 
         this.splitContainer1.Panel2.Controls.Add(this.pan_PropGridPan);
         this.splitContainer1.Size = new System.Drawing.Size(598, 364);
         this.splitContainer1.SplitterDistance = 259;
         this.splitContainer1.SplitterWidth = 8;
         this.splitContainer1.TabIndex = 2;
         // 
         // lvItems
         // 
         this.lvItems.BackColor = System.Drawing.SystemColors.Window;
         this.lvItems.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
         this.lvItems.CheckBoxes = true;
         this.lvItems.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3});
         this.lvItems.Dock = System.Windows.Forms.DockStyle.Fill;
         this.lvItems.ForeColor = System.Drawing.SystemColors.WindowText;
         this.lvItems.FullRowSelect = true;
         this.lvItems.GridLines = true;
         this.lvItems.HideSelection = false;
         this.lvItems.ImeMode = System.Windows.Forms.ImeMode.On;
         this.lvItems.Location = new System.Drawing.Point(32, 0);
         this.lvItems.Name = "lvItems";
         this.lvItems.ShowItemToolTips = true;
         this.lvItems.Size = new System.Drawing.Size(227, 364);
         this.lvItems.TabIndex = 17;
         this.lvItems.UseCompatibleStateImageBehavior = false;
         this.lvItems.View = System.Windows.Forms.View.Details;
         this.lvItems.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.OnLbItemsColumnClick);
         this.lvItems.SelectedIndexChanged += new System.EventHandler(this.OnLbItemsSelectedIndexChanged);
         // 
         // columnHeader1
         // 
         this.columnHeader1.Text = "Nombre";
         this.columnHeader1.Width = 140;
         // 
         // columnHeader2
         // 
         this.columnHeader2.Text = "Guía";
         this.columnHeader2.Width = 50;
         // 
         // columnHeader3
         // 
         this.columnHeader3.Text = "SRID";
         this.columnHeader3.Width = 40;
         // 
         // panel2
         // 
         this.panel2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
         this.panel2.Controls.Add(this.buttonAdd);
         this.panel2.Controls.Add(this.btn_Up);
         this.panel2.Controls.Add(this.buttonDelete);
         this.panel2.Controls.Add(this.buttonDown);
         this.panel2.Dock = System.Windows.Forms.DockStyle.Left;
         this.panel2.Location = new System.Drawing.Point(0, 0);
         this.panel2.Name = "panel2";
         this.panel2.Size = new System.Drawing.Size(32, 364);
         this.panel2.TabIndex = 16;
         // 
         // buttonAdd
         // 
         this.buttonAdd.Image = global::ZenlaVo.Common.ComponentModel.Properties.Resources.arrow_top;
         this.buttonAdd.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
         this.buttonAdd.Location = new System.Drawing.Point(3, 27);
         this.buttonAdd.Name = "buttonAdd";
         this.buttonAdd.Padding = new System.Windows.Forms.Padding(2, 0, 2, 0);
         this.buttonAdd.Size = new System.Drawing.Size(26, 24);
         this.buttonAdd.TabIndex = 8;
         this.buttonAdd.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
         this.buttonAdd.UseVisualStyleBackColor = true;
         this.buttonAdd.Click += new System.EventHandler(this.OnBtnTopClick);
         // 
         // btn_Up
         // 
         this.btn_Up.Image = global::ZenlaVo.Common.ComponentModel.Properties.Resources.arrow_up;
         this.btn_Up.Location = new System.Drawing.Point(3, 56);
         this.btn_Up.Name = "btn_Up";
         this.btn_Up.Size = new System.Drawing.Size(26, 24);
         this.btn_Up.TabIndex = 10;
         this.btn_Up.UseVisualStyleBackColor = true;
         this.btn_Up.Click += new System.EventHandler(this.OnBtnUpClick);
         // 
         // buttonDelete
         // 
         this.buttonDelete.Image = global::ZenlaVo.Common.ComponentModel.Properties.Resources.arrow_button;
         this.buttonDelete.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
         this.buttonDelete.Location = new System.Drawing.Point(3, 114);
         this.buttonDelete.Name = "buttonDelete";
         this.buttonDelete.Padding = new System.Windows.Forms.Padding(2, 0, 2, 0);
         this.buttonDelete.Size = new System.Drawing.Size(26, 24);
         this.buttonDelete.TabIndex = 9;
         this.buttonDelete.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
         this.buttonDelete.UseVisualStyleBackColor = true;
         this.buttonDelete.Click += new System.EventHandler(this.OnBtnBottomClick);
         // 
         // buttonDown
         // 
         this.buttonDown.Image = global::ZenlaVo.Common.ComponentModel.Properties.Resources.arrow_down;
         this.buttonDown.Location = new System.Drawing.Point(3, 85);
         this.buttonDown.Name = "buttonDown";
         this.buttonDown.Size = new System.Drawing.Size(26, 24);
         this.buttonDown.TabIndex = 11;
         this.buttonDown.UseVisualStyleBackColor = true;
         this.buttonDown.Click += new System.EventHandler(this.OnBtnDownClick);
         // 
         // pan_MainPan
         // 
         this.pan_MainPan.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
         this.pan_MainPan.Controls.Add(this.splitContainer1);
         this.pan_MainPan.Dock = System.Windows.Forms.DockStyle.Fill;
         this.pan_MainPan.Location = new System.Drawing.Point(0, 0);
         this.pan_MainPan.Name = "pan_MainPan";
         this.pan_MainPan.Size = new System.Drawing.Size(600, 366);
         this.pan_MainPan.TabIndex = 13;
         // 
         // CustomCollectionElegibleForm
         // 
         this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
         this.BackColor = System.Drawing.SystemColors.Control;
         this.CancelButton = this.btn_Cancel;
         this.ClientSize = new System.Drawing.Size(600, 398);
         this.ControlBox = false;
         this.Controls.Add(this.pan_MainPan);
         this.Controls.Add(this.pan_ButtonsPan);
         this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
         this.KeyPreview = true;
         this.MinimumSize = new System.Drawing.Size(480, 300);
         this.Name = "CustomCollectionElegibleForm";
         this.ShowInTaskbar = false;
         this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
         this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
         this.Text = "CustomCollectionEditor";
         this.VisibleChanged += new System.EventHandler(this.OnCustomCollectionEditorFormVisibleChanged);
         this.pan_ButtonsPan.ResumeLayout(false);
         this.pan_PropGridPan.ResumeLayout(false);
         this.ecwViewPan.ResumeLayout(false);
         ((System.ComponentModel.ISupportInitialize)(this.ecwViewPicture)).EndInit();
         this.panel3.ResumeLayout(false);
         this.splitContainer1.Panel1.ResumeLayout(false);
         this.splitContainer1.Panel2.ResumeLayout(false);
         ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
         this.splitContainer1.ResumeLayout(false);
         this.panel2.ResumeLayout(false);
         this.pan_MainPan.ResumeLayout(false);
         this.ResumeLayout(false);

      }

      /// <summary>
      /// Setea o retorna la colección elegible que se edita y trae sus items
      /// </summary>
      public object Sender
      {
         get
         {
            return oSender;
         }
         set
         {
            // The value must be stored before LoadItems runs, because LoadItems and everything
            // after it read oSender.
            oSender = value;
            LoadItems();
         }
      }

      public CustomCollectionElegibleForm()
      {
         // Required designer support
         InitializeComponent();
         // The image panel shares the property grid's area, so it stays hidden until
         // OnShowBtnClick shows it.
         ecwViewPan.Visible = false;
         ecwViewPan.Dock = DockStyle.Fill;
         lvItems.Items.Clear();
         Application.Idle += new EventHandler(Application_Idle);
      }

      protected override void OnKeyUp(KeyEventArgs e)
      {
         base.OnKeyUp(e);
         // KeyPreview is on, so the form sees Escape first; from any other control, Escape returns
         // focus to the list.
         if (e.KeyData == Keys.Escape && !lvItems.Focused)
         {
            lvItems.Focus();
         }
      }

      private void Application_Idle(object sender, EventArgs e)
      {
      }

      /// <summary>
      /// Actualiza los items que entran en la colección
      /// </summary>
      private void LoadItems()
      {
         // If the sender is not an IElegibleCollection, nothing is reloaded and the list keeps its
         // previous rows.
         IElegibleCollection collection = oSender as IElegibleCollection;
         if (collection != null)
         {
            // The collection recomputes its eligible items before they are read, so the rows
            // reflect its current state.
            collection.UpdateElegibleItems();
            IList elegibleItems = collection.ElegibleItems;
            CopyItemsToListView(elegibleItems);
            UpdateSelectedItems();
            // The title comes from a Caption property on the runtime type of the eligible list, if
            // it has one; otherwise a fixed title is used.
            PropertyInfo captionInfo = elegibleItems.GetType().GetProperty("Caption");
            this.Text = captionInfo != null ? captionInfo.GetValue(elegibleItems, null).ToString() : "Selector de Colecciones";
            if (lvItems.Items.Count > 0)
            {
               // Selecting the first row fills the property grid through
               // OnLbItemsSelectedIndexChanged; with no rows, the grid is cleared instead.
               lvItems.Items[0].Selected = true;
               lvItems.Select();
            }
            else
            {
               propGrid.SelectedObject = null;
            }
         }
      }

      // Marca en la lista los items que estan seleccionados
      private void UpdateSelectedItems()
      {
         // A hard cast, unlike LoadItems, so a sender that is not an IElegibleCollection throws
         // here.
         IElegibleCollection collection = (IElegibleCollection)oSender;
         if (collection != null)
         {
            for (int i = 0; i < lvItems.Items.Count; i++)
            {
               Type selectedType = collection.SelectedItems.GetType();
               object[] args = new object[] { lvItems.Items[i].Tag };
               // Contains is called by reflection with DeclaredOnly, so the runtime type of
               // SelectedItems must declare Contains itself; an inherited one is not found. The
               // argument is the row's clone, so whether a row is checked depends on how that
               // Contains matches a clone.
               lvItems.Items[i].Checked = (bool)selectedType.InvokeMember("Contains",
                  BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.InvokeMethod,
                  null, collection.SelectedItems, args);
            }
         }
      }

      /// <summary>
      /// SWAP de los items  en el LB
      /// </summary>
      private void SwapItems(int i)
      {
         // Swaps row i with row i-1; i of 0 or past the end does nothing. Example with rows A,B,C
         // and i=2: B is removed (A,C) and reinserted at 2 (A,C,B), so C moves up one.
         if (i > 0 && i < lvItems.Items.Count)
         {
            bool iCurSel = lvItems.Items[i].Selected;
            bool iPrevSel = lvItems.Items[i - 1].Selected;
            ListViewItem liSav = lvItems.Items[i - 1];

            lvItems.Items.Remove(liSav);
            lvItems.Items.Insert(i, liSav);
            // Selection flags are swapped with the rows, so a selected row stays selected at its
            // new position.
            lvItems.Items[i].Selected = iPrevSel;
            lvItems.Items[i - 1].Selected = iCurSel;
            lvItems.Select();
         }
      }

      // De la colección de items elegibles a el LB
      private void CopyItemsToListView(IList source)
      {
         lvItems.BeginUpdate();
         lvItems.Items.Clear();
         // Removing the sorter keeps the rows in the collection's own order while they are added.
         lvItems.ListViewItemSorter = null;

         foreach (object sourceItem in source)
         {
            // Rows hold clones, so grid edits leave the collection's items unchanged until OK
            // copies the clones back.
            object item = Helpers.Clone(sourceItem);
            // The first column is the item formatted with "000"; a number such as 7 shows as 007,
            // and other types format themselves or use ToString.
            string[] texts = new string[] { string.Format("{0:000}", item), "", "" };
            Type itemType = item.GetType();
            PropertyInfo propInfo = itemType.GetProperty("ClipAttribute");
            if (propInfo != null)
            {
               object clipValue = propInfo.GetValue(item, null);
               if (clipValue != null)
                  texts[1] = clipValue.ToString();
            }
            propInfo = itemType.GetProperty("Srid");
            if (propInfo != null)
            {
               object sridValue = propInfo.GetValue(item, null);
               if (sridValue != null)
                  texts[2] = sridValue.ToString();
            }
            ListViewItem lvi = new ListViewItem(texts);
            lvi.Tag = item;
            lvItems.Items.Add(lvi);
         }

         lvItems.EndUpdate();
      }

      // Desde el LB hasta la colección destino
      private void CopyItemsFromListView(IList source, IList dest)
      {
         lvItems.BeginUpdate();
         // dest is cleared first, so afterwards it holds exactly the Tags of source, in list
         // order.
         dest.Clear();

         foreach (ListViewItem item in source)
         {
            dest.Add(item.Tag);
         }

         lvItems.EndUpdate();
      }

      private void OnOkClick(object sender, EventArgs e)
      {
         CopyItemsFromListView(lvItems.Items, ((IElegibleCollection)oSender).ElegibleItems);
         // Both collections are filled from the rows in their current display order, including any
         // order left by sorting.
         CopyItemsFromListView(lvItems.CheckedItems, ((IElegibleCollection)oSender).SelectedItems);
         // Releases the preview bitmap before the form closes.
         OnCloseEcwViewBtnClick(null, null);
         DialogResult = DialogResult.OK;
         Close();
      }

      private void OnBtnCancelClick(object sender, EventArgs e)
      {
         OnCloseEcwViewBtnClick(null, null);
         Close();
      }

      private void OnBtnTopClick(object sender, EventArgs e)
      {
         try
         {
            swapping = true;
            // Setting the order to None makes the comparer return 0, so an active sort does not
            // undo the rows that are moved.
            if (lvItems.ListViewItemSorter != null)
            {
               ((ListViewItemComparer)lvItems.ListViewItemSorter).OrderOfSort = SortOrder.None;
            }

            lvItems.BeginUpdate();
            ListView.SelectedIndexCollection loIndexes = lvItems.SelectedIndices;
            // With no selection this is 0 and the loop is skipped.
            int liIndex = loIndexes.Count > 0 ? loIndexes[0] : 0;
            // Each pass moves every selected row up one, until the first selected index reaches 0;
            // loIndexes is the list view's live collection, so it shows the new positions after
            // each pass.
            while (liIndex > 0)
            {
               foreach (int loIndex in loIndexes)
                  SwapItems(loIndex);
               liIndex = loIndexes[0];
            }
            lvItems.Select();
            lvItems.EndUpdate();
         }
         finally
         {
            swapping = false;
         }
      }

      private void OnBtnUpClick(object sender, EventArgs e)
      {
         try
         {
            swapping = true;
            if (lvItems.ListViewItemSorter != null)
            {
               ((ListViewItemComparer)lvItems.ListViewItemSorter).OrderOfSort = SortOrder.None;
            }

            lvItems.BeginUpdate();
            ListView.SelectedIndexCollection loIndexes = lvItems.SelectedIndices;

            // Moves the selection up only when its first row is not already at the top.
            if (loIndexes.Count > 0 && loIndexes[0] > 0)
            {
               foreach (int loIndex in loIndexes)
               {
                  SwapItems(loIndex);
               }
            }
            else
            {
               lvItems.Select();
            }
            lvItems.EndUpdate();
         }
         finally
         {
            swapping = false;
         }
      }

      private void OnBtnDownClick(object sender, EventArgs e)
      {
         try
         {
            swapping = true;
            if (lvItems.ListViewItemSorter != null)
            {
               ((ListViewItemComparer)lvItems.ListViewItemSorter).OrderOfSort = SortOrder.None;
            }

            lvItems.BeginUpdate();
            ListView.SelectedIndexCollection loIndexes = lvItems.SelectedIndices;
            ArrayList loIndexesList = new ArrayList();
            // Indices are reversed into descending order so the lowest selected row moves first
            // and does not swap with another selected row.
            foreach (int loIndex in loIndexes)
               loIndexesList.Insert(0, loIndex);

            // Moves down only when the lowest selected row is not already last; SwapItems(k+1)
            // exchanges rows k and k+1.
            if (loIndexesList.Count > 0 && (int)loIndexesList[0] < lvItems.Items.Count - 1)
            {
               foreach (int loIndex in loIndexesList)
                  SwapItems(loIndex + 1);
            }
            else
            {
               lvItems.Select();
            }
            lvItems.EndUpdate();
         }
         finally
         {
            swapping = false;
         }
      }

      private void OnBtnBottomClick(object sender, EventArgs e)
      {
         try
         {
            swapping = true;
            if (lvItems.ListViewItemSorter != null)
            {
               ((ListViewItemComparer)lvItems.ListViewItemSorter).OrderOfSort = SortOrder.None;
            }

            lvItems.BeginUpdate();
            // La lista esta ordenada ultimo a primero.
            ListView.SelectedIndexCollection loIndexes = lvItems.SelectedIndices;
            ArrayList loIndexesList = new ArrayList();
            foreach (int loIndex in loIndexes)
               loIndexesList.Insert(0, loIndex);

            // With no selection this starts at the last index and the loop is skipped.
            int liIndex = loIndexesList.Count > 0 ? (int)loIndexesList[0] : lvItems.Items.Count - 1;
            while (liIndex < lvItems.Items.Count - 1)
            {
               foreach (int loIndex in loIndexesList)
                  SwapItems(loIndex + 1);

               // The descending list is rebuilt from the live selection after each pass, so passes
               // repeat until the lowest selected row is last.
               loIndexesList = new ArrayList();
               foreach (int loIndex in loIndexes)
                  loIndexesList.Insert(0, loIndex);
               liIndex = (int)loIndexesList[0];
            }
            lvItems.Select();
            lvItems.EndUpdate();
         }
         finally
         {
            swapping = false;
         }
      }

      // Cuando el LB es cambiado por seleccion, esto es llamado.
      private void OnLbItemsSelectedIndexChanged(object sender, EventArgs e)
      {
         if (!swapping)
         {
            // The grid receives the Tags of all selected rows, so a change made in it applies to
            // every selected clone.
            object[] loValues = new object[lvItems.SelectedItems.Count];
            for (int i = 0; i < lvItems.SelectedItems.Count; i++)
            {
               ListViewItem loListViewItem = lvItems.SelectedItems[i];
               loValues[i] = loListViewItem.Tag;
            }
            propGrid.SelectedObjects = loValues;
         }
      }

      /// <summary>
      /// Ubica el formulario al hacerse visible
      /// </summary>
      private void OnCustomCollectionEditorFormVisibleChanged(object sender, EventArgs e)
      {
         if (this.Visible)
         {
            // The form opens 20 pixels right of and below an active CustomCollectionEditorForm;
            // otherwise it is centered on the screen.
            Form frm = Form.ActiveForm;
            if (frm is CustomCollectionEditorForm)
            {
               Point pt = frm.Location;
               pt.Offset(20, 20);
               Location = pt;
            }
            else
            {
               CenterToScreen();
            }
         }
      }

      // Cuando una propiedad es editada en el propGrid
      private void OnPropGridPropertyValueChanged(object s, PropertyValueChangedEventArgs e)
      {
         // After an edit, only the Guía and SRID columns of the selected rows are rewritten from
         // their clones; a null value shows as empty.
         foreach (int index in lvItems.SelectedIndices)
         {
            ListViewItem lvi = lvItems.Items[index];
            Type itemType = lvi.Tag.GetType();
            PropertyInfo propInfo = itemType.GetProperty("ClipAttribute");
            if (propInfo != null)
               lvi.SubItems[1].Text = (propInfo.GetValue(lvi.Tag, null) ?? "").ToString();
            propInfo = itemType.GetProperty("Srid");
            if (propInfo != null)
               lvi.SubItems[2].Text = (propInfo.GetValue(lvi.Tag, null) ?? "").ToString();
         }
      }

      // Ordena la lista por la columna seleccionada
      private void OnLbItemsColumnClick(object sender, ColumnClickEventArgs e)
      {
         // The first click on a column only installs an ascending comparer. Later clicks on the
         // same column toggle the direction, and a click on another column switches to it in
         // ascending order before sorting.
         if (lvItems.ListViewItemSorter != null)
         {
            ListViewItemComparer comparer = lvItems.ListViewItemSorter as ListViewItemComparer;
            if (comparer != null)
            {
               if (comparer.Column == e.Column)
               {
                  comparer.OrderOfSort = comparer.OrderOfSort == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending;
               }
               else
               {
                  comparer.Column = e.Column;
                  comparer.OrderOfSort = SortOrder.Ascending;
               }
            }
            lvItems.Sort();
         }
         else
         {
            lvItems.ListViewItemSorter = new ListViewItemComparer(e.Column);
         }
      }

      #region ECW View
      private void OnShowBtnClick(object sender, EventArgs e)
      {
         ShowEcwViewer();
      }

      private void OnRefreshEcwViewBtnClick(object sender, EventArgs e)
      {
         // Disposes the previous bitmap before replacing it.
         if (ecwViewPicture.Image != null)
         {
            ecwViewPicture.Image.Dispose();
         }

         IList selectedItems = new ArrayList();
         foreach (ListViewItem lvi in lvItems.SelectedItems)
            selectedItems.Add(lvi.Tag);

         Type t = oSender.GetType();
         Type[] ttypes = new Type[4] { Type.GetType("System.Collections.IList"),
                                       Type.GetType("System.Int32"),
                                       Type.GetType("System.Int32"),
                                       Type.GetType("System.Boolean")};
         // The sender's runtime type must have a public GetBitmap(IList, int, int, bool); it is
         // called with the selected clones, the picture box size and false. A result that is not a
         // Bitmap leaves the picture empty.
         MethodInfo mi = t.GetMethod("GetBitmap", ttypes);
         object[] pars = new object[4] { selectedItems,
                                         ecwViewPicture.Width,
                                         ecwViewPicture.Height,
                                         false };
         Bitmap dtmBitmap = mi.Invoke(oSender, pars) as Bitmap;
         ecwViewPicture.Image = dtmBitmap;
      }

      private void OnCloseEcwViewBtnClick(object sender, EventArgs e)
      {
         if (ecwViewPicture.Image != null)
         {
            ecwViewPicture.Image.Dispose();
            // The image is cleared after disposing, so a later refresh or close does not dispose
            // it again.
            ecwViewPicture.Image = null;
         }
         ecwViewPan.Visible = false;
         lvItems.Focus();
      }

      private void ShowEcwViewer()
      {
         ecwViewPan.Visible = true;
         // Shows the panel before rendering, so the bitmap is requested at the picture box's
         // visible size.
         OnRefreshEcwViewBtnClick(null, null);
      }
      #endregion

      /// <summary>
      /// Comparador para que la lista sea ordenada por cualquier columna
      /// </summary>
      private class ListViewItemComparer : IComparer
      {
         private int col;
         private SortOrder orderOfSort;

         public ListViewItemComparer(int column)
         {
            col = column;
            orderOfSort = SortOrder.Ascending;
         }

         public int Column
         {
            get { return col; }
            set { col = value; }
         }

         public SortOrder OrderOfSort
         {
            get { return orderOfSort; }
            set { orderOfSort = value; }
         }

         /// <summary>
         /// Compares the text of the chosen column ordinally, so "10" sorts before "9". Descending
         /// negates the result, and None returns 0, which leaves the rows unordered relative to
         /// each other.
         /// </summary>
         public int Compare(object x, object y)
         {
            int returnVal = String.CompareOrdinal(((ListViewItem)x).SubItems[col].Text,
                                                  ((ListViewItem)y).SubItems[col].Text);
            if (orderOfSort == SortOrder.Ascending)
               return returnVal;
            else if (orderOfSort == SortOrder.Descending)
               return (-returnVal);
            else
               return 0;
         }
      }
   }
}
