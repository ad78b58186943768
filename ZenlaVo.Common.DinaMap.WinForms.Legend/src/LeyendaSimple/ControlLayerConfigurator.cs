/*
 * Shows a layer tree whose node tags are LayerTreeNode objects wrapping VisualElement instances,
 * and turns right-clicks on nodes into a context menu built for the clicked element's type. No
 * menu item does any work here: each item's handler re-raises one of the public events with this
 * control as sender, so a host subscribes to those events and works out the target from the tree.
 * Node-control hooks hide the checkbox or icon for some group types and choose fonts, colors and
 * highlight per element while drawing. The Spanish menu captions get their defaults in the static
 * constructor before Helpers.TranslateMessages is called.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;


using ZenlaVo.Common.DinaMap;
using ZenlaVo.Common.DinaMap.Commands;
using ZenlaVo.Common.DinaMap.DocumentModel;

using ZenlaVo.Common.DinaMap.ViewOperations;

using ZenlaVo.Common.Vector.StdLocalGPXSource;

using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Providers;

using System.Drawing.Design;

using Aga.Controls.Tree.NodeControls;
using Aga.Controls.Tree;
using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;
using ZenlaVo.Common.DinaMap.WinForms.Commands.Document;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.WinControls;
using ZenlaVo.Common.Types;



namespace ZenlaVo.Common.DinaMap.WinForms.Legend.LeyendaSimple
{
	/// <summary>
	/// Implements IToolTipProvider so nodeControlTextBox can ask this control for each node's
	/// tooltip through GetToolTip.
	/// </summary>
	public class ControlLayerConfigurator : UserControl, IToolTipProvider
	{
		#region TRANSLATE

		/// <summary>
		/// Captions for the context menu items; the static constructor assigns each one a Spanish
		/// default.
		/// </summary>
		static string MSG_SaveViewConfig;
		static string MSG_Save;
		static string MSG_SaveAs;
		static string MSG_Export;
		static string MSG_ExportToShape;
		static string MSG_ExportToKML;
		static string MSG_ExportToCroquisWKT;
		static string MSG_ExportSelectionToShape;
		static string MSG_ExportSelectionToKML;
		static string MSG_ExportSelectionToCroquisWKT;
		static string MSG_ZoomToLayer;
		static string MSG_EnableLayer;
		static string MSG_RemoveLayer;
		static string MSG_LinkLayer;
		static string MSG_ChangeLayerDate;
		static string MSG_LinkGroupLayers;
		static string MSG_ChangeGroupLayersDate;

		static ControlLayerConfigurator()
		{
			MSG_SaveViewConfig = "Salvar configuración de vista";
			MSG_Save = "Salvar capa";
			MSG_SaveAs = "Salvar capa como";
			MSG_Export = "Exportar";
			MSG_ExportToShape = "Exportar capa a Shape";
			MSG_ExportToKML = "Exportar capa a KML";
			MSG_ExportToCroquisWKT = "Exportar capa a Croquis WKT";
			MSG_ExportSelectionToShape = "Exportar selección a Shape";
			MSG_ExportSelectionToKML = "Exportar selección a KML";
			MSG_ExportSelectionToCroquisWKT = "Exportar selección a Croquis WKT";
			MSG_ZoomToLayer = "Zoom a la capa";
			MSG_EnableLayer = "Habilitar capa";
			MSG_RemoveLayer = "Quitar capa";
			MSG_LinkLayer = "Visualizar la capa en otra fecha";
			MSG_ChangeLayerDate = "Cambiar la fecha de visualización de la capa";
			MSG_LinkGroupLayers = "Visualizar las capas del grupo en otra fecha";
			MSG_ChangeGroupLayersDate = "Cambiar la fecha de visualización de las capas del grupo";

            // Called only after every caption above has its default value.
            Helpers.TranslateMessages<ControlLayerConfigurator>();
		}

		#endregion

		/// <summary>
		/// Each event starts with an empty delegate, so the On* handlers can raise it without a
		/// null check even when no host has subscribed.
		/// </summary>
		public event EventHandler LayerRemoved = delegate { };
		public event EventHandler LinkVectorLayer = delegate { };
		public event EventHandler ChangeDateVectorLayer = delegate { };
		public event EventHandler ZoomToVectorLayer = delegate { };
		public event EventHandler ZoomToRasterLayer = delegate { };
		public event EventHandler LayerEnabledChanged = delegate { };
		public event EventHandler SaveConfig = delegate { };
		public event EventHandler Save = delegate { };
		public event EventHandler SaveAs = delegate { };
		public event EventHandler ExportToShape = delegate { };
		public event EventHandler ExportSelectionToShape = delegate { };
		public event EventHandler ExportToKML = delegate { };
		public event EventHandler ExportSelectionToKML = delegate { };
		public event EventHandler ExportToCroquisWKT = delegate { };
		public event EventHandler ExportSelectionToCroquisWKT = delegate { };


		#region FIELD

		readonly System.Drawing.Font fontVisualizacion;
		readonly System.Drawing.Font fontRootGroups;
		/// <summary>
		/// Wraps a ContextMenuStrip created inside the components container, so disposing
		/// components also disposes the menu.
		/// </summary>
		protected readonly ContextMenuHelper contextMenu;

		#endregion

		public ControlLayerConfigurator()
		{
			InitializeComponent();

			// InitializeComponent never assigns components, so it is created here to give the
			// ContextMenuStrip an owner that Dispose will clean up.
			if (components == null) components = new Container();

			var cms = new ContextMenuStrip(components);
			this.contextMenu = new ContextMenuHelper(cms);

			// Overrides the designer's HideSelection = true so the selected node stays highlighted
			// while the menu has focus; the tree gets no ContextMenuStrip of its own because the
			// menu is shown by hand in treeView_NodeMouseClick.
			this.treeView.HideSelection = false;
			this.treeView.ContextMenuStrip = null;

			var nodeControlDinamico = new DrawingToolNodeControl();
			// Index 2 puts this control after the checkbox (0) and the icon (1) added by
			// InitializeComponent, and before the text box.
			this.treeView.NodeControls.Insert(2, nodeControlDinamico);

			this.fontVisualizacion = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold);
			this.fontRootGroups = new System.Drawing.Font("Arial", 8F, System.Drawing.FontStyle.Bold);

			this.treeView.NodeMouseClick += new System.EventHandler<Aga.Controls.Tree.TreeNodeAdvMouseEventArgs>(this.treeView_NodeMouseClick);
			this.treeView.ShowNodeToolTips = true;

			this.nodeControlIcon.IsVisibleValueNeeded += new System.EventHandler<Aga.Controls.Tree.NodeControls.NodeControlValueEventArgs>(nodeControlIcon_IsVisibleValueNeeded);
			this.nodeControlVisible.IsVisibleValueNeeded += new System.EventHandler<Aga.Controls.Tree.NodeControls.NodeControlValueEventArgs>(nodeControlVisible_IsVisibleValueNeeded);
			this.nodeControlTextBox.DrawText += new System.EventHandler<Aga.Controls.Tree.NodeControls.DrawEventArgs>(this.nodeControlTextBox_DrawText);
			this.nodeControlTextBox.ToolTipProvider = this;
			this.nodeControlTextBox.VerticalAlign = VerticalAlignment.Center;
		}

		public string GetToolTip(TreeNodeAdv node, Aga.Controls.Tree.NodeControls.NodeControl nodeControl)
		{
			// Assumes every node's Tag is a LayerTreeNode; any other tag makes the cast throw.
			return ((LayerTreeNode)node.Tag).ToolTip;
		}

		/// <summary>
		/// The designer leaves Model null and nothing in this class assigns it, so the tree is
		/// empty until a caller sets one through this property.
		/// </summary>
		public TreeViewAdv TreeView { get { return this.treeView; } }


		/// <summary>
		/// Hidden from the property grid and from designer serialization, so InitializeComponent
		/// never gets a value for it.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public GeometryEdit GeometryEdit { get; set; }

		void treeView_NodeMouseClick(object sender, Aga.Controls.Tree.TreeNodeAdvMouseEventArgs e)
		{
			// Only right-clicks that land on a node build a menu; all other clicks go through to
			// the tree unchanged.
			if (e.Button != System.Windows.Forms.MouseButtons.Right || e.Node == null) return;

			this.CreateMenu(((LayerTreeNode)e.Node.Tag).Element);

			this.contextMenu.CleanSep();
			if (this.contextMenu.Count > 0)
			{
				// The menu events carry only this control and the click arguments, so the clicked
				// node is selected first to leave the target reachable through
				// TreeView.SelectedNode.
				this.treeView.SelectedNode = e.Node;

				this.contextMenu.ContextMenuStrip.Show(Control.MousePosition);
				// Marked handled only when a menu was shown; with an empty menu the tree processes
				// the click itself.
				e.Handled = true;
			}
		}

		/// <summary>
		/// Rebuilds the menu from scratch on every right-click. Virtual and paired with the
		/// protected MenuItem helpers so subclasses can add items or replace them.
		/// </summary>
		protected virtual void CreateMenu(VisualElement element)
		{
			this.contextMenu.Clear();

			if (element is Visualization)
			{
				this.MenuItem(MSG_SaveViewConfig, Properties.Resources.Save, OnSaveConfig);
			}
			else if (element is VisualGroup)
			{
				// Compared by reference: only the visualization's own VectorLayers root group
				// offers Save. Other GrupoDCV groups get the link and date items for the whole
				// group.
				if (element.RootGroup == element.Visualization.VectorLayers)
				{
					this.MenuItem(MSG_Save, Properties.Resources.Save, OnSave);
				}
				else if (element.ElementType == VisualElementTypes.GrupoDCV)
				{
					this.MenuItem(MSG_LinkGroupLayers, Properties.Resources.calendar_link, OnLinkVectorLayer);
					this.MenuItem(MSG_ChangeGroupLayersDate, Properties.Resources.calendar_link, OnChangeDateVectorLayer);
				}
			}
			else if (element is VisualVectorLayer)
			{
				var vl = (element as VisualVectorLayer).Layer;
				// The layer and its metadata may each be null; zoom and the Export submenu need
				// metadata.
				var md = vl == null ? null : vl.Metadata;

				if (md != null)
				{
					this.MenuItem(MSG_ZoomToLayer, Properties.Resources.ZoomSelection, OnZoomToVectorLayer);
				}

				if (!element.Enabled)
				{
					this.MenuItem(MSG_EnableLayer, Properties.Resources.exclamation, OnLayerEnabledChanged);
				}

				// Temporal items need a layer, metadata, a provider and provider info, and then
				// either the provider or the metadata must support temporality. A layer that is
				// not a link can only be linked; a linked layer can change its date or be removed.
				if (vl != null && md != null && vl.Provider != null)
				{
					var pi = vl.Provider.GetProviderInfo();

					if (pi != null)
					{
						if (pi.SupportsTemporality || md.SupportsTemporality)
						{
							if (!vl.IsLink)
							{
								this.MenuItem(MSG_LinkLayer, Properties.Resources.calendar_link, OnLinkVectorLayer);
							}
							else
							{
								this.MenuItem(MSG_ChangeLayerDate, Properties.Resources.calendar_link, OnChangeDateVectorLayer);
								this.MenuItem(MSG_RemoveLayer, Properties.Resources.vector_delete, OnLayerRemoved);
							}
						}
					}
				}
				
				if (md != null)
				{
					// The submenu is built detached and attached only at the end, if it still has
					// items after CleanSep.
					var smExport = this.contextMenu.CreateSubMenu(MSG_Export);

					if (md.CanSave)
					{
						this.MenuItem(smExport, MSG_Save, Properties.Resources.Save, this.OnSave);
					}
					if (md.CanSaveAs)
					{
						this.MenuItem(smExport, MSG_SaveAs, Properties.Resources.Save, this.OnSaveAs);
					}

					this.contextMenu.AddSep(smExport);

					if (md.CanExportToShape)
					{
						this.MenuItem(smExport, MSG_ExportToShape, Properties.Resources.Save, this.OnExportToShape);
					}
					if (md.CanExportToKML)
					{
						this.MenuItem(smExport, MSG_ExportToKML, Properties.Resources.Save, this.OnExportToKML);
					}
					if (md.CanExportToCroquis)
					{
						this.MenuItem(smExport, MSG_ExportToCroquisWKT, Properties.Resources.Save, this.OnExportToCroquisWKT);
					}

					this.contextMenu.AddSep(smExport);

					// vl cannot be null here because md came from it. The three selection exports
					// are offered together whenever anything is selected, without checking the
					// CanExport flags.
					if (vl.Selection.Count > 0)
					{
						this.MenuItem(smExport, MSG_ExportSelectionToShape, Properties.Resources.Save, this.OnExportSelectionToShape);
						this.MenuItem(smExport, MSG_ExportSelectionToKML, Properties.Resources.Save, this.OnExportSelectionToKML);
						this.MenuItem(smExport, MSG_ExportSelectionToCroquisWKT, Properties.Resources.Save, this.OnExportSelectionToCroquisWKT);
					}

					this.contextMenu.CleanSep(smExport);
					if (smExport.DropDownItems.Count > 0) this.contextMenu.AddItem(smExport);
				}
			}
			else if (element is VisualRasterLayer)
			{
				if (!element.Enabled)
				{
					this.MenuItem(MSG_EnableLayer, Properties.Resources.exclamation, OnLayerEnabledChanged);
				}

				// Raster zoom is always offered, unlike vector zoom, which needs metadata.
				this.MenuItem(MSG_ZoomToLayer, Properties.Resources.ZoomSelection, OnZoomToRasterLayer);
			}
		}

		protected void MenuItem(string text, Image image, EventHandler handler)
		{
			this.contextMenu.AddItem(text, image, handler);
		}

		protected void MenuItem(ToolStripMenuItem submenu, string text, Image image, EventHandler handler)
		{
			this.contextMenu.AddItem(submenu, text, image, handler);
		}

		#region EVENTOS DEL TREE

		

		/// <summary>
		/// Only ever sets false; for other element types e.Value keeps whatever the tree control
		/// supplied. Static because it uses no instance state.
		/// </summary>
		static void nodeControlIcon_IsVisibleValueNeeded(object sender, Aga.Controls.Tree.NodeControls.NodeControlValueEventArgs e)
		{
			var element = ((LayerTreeNode)e.Node.Tag).Element;

			if (element.ElementType == VisualElementTypes.CategoriaRasterLocal ||
				element.ElementType == VisualElementTypes.GrupoRootKML ||
				element.ElementType == VisualElementTypes.GrupoRootDinamico)
			{
				e.Value = false;
			}
		}

		/// <summary>
		/// This list is wider than the icon list: local vector groups and GrupoRootKMLDinamico also
		/// lose their checkbox but keep their icon.
		/// </summary>
		static void nodeControlVisible_IsVisibleValueNeeded(object sender, Aga.Controls.Tree.NodeControls.NodeControlValueEventArgs e)
		{
			var element = ((LayerTreeNode)e.Node.Tag).Element;

			if (element.ElementType == VisualElementTypes.CategoriaRasterLocal ||
				element.ElementType == VisualElementTypes.GrupoVectorLocal ||
				element.ElementType == VisualElementTypes.GrupoRootKML ||
				element.ElementType == VisualElementTypes.GrupoRootKMLDinamico ||
				element.ElementType == VisualElementTypes.GrupoRootDinamico)
			{
				e.Value = false;
			}
		}

		/// <summary>
		/// Chooses font and colors per element while drawing. For vector layers, the gray
		/// out-of-extension check comes first, so a selected layer that is out of extension is
		/// shown gray and not highlighted.
		/// </summary>
		void nodeControlTextBox_DrawText(object sender, Aga.Controls.Tree.NodeControls.DrawEventArgs e)
		{
			var v = ((LayerTreeNode)e.Node.Tag).Element;

			if (v is Visualization)
			{
				e.Font = this.fontVisualizacion;
			}
			else if (v is VisualGroup)
			{
				if (v.ElementType == VisualElementTypes.GrupoDCV ||
					v.ElementType == VisualElementTypes.GrupoRootVector ||
					v.ElementType == VisualElementTypes.GrupoRootKML ||
					v.ElementType == VisualElementTypes.GrupoRootDinamico)
				{
					e.Font = this.fontRootGroups;
				}
			}
			else if (v is VisualVectorLayer)
			{
				var vl = v as VisualVectorLayer;

				if (!vl.IsVisibleInExtension())
				{
					e.TextColor = SystemColors.GrayText;
				}
				else if (vl.Layer == v.Visualization.Document.SelectedVectorLayer)
				{
					e.TextColor = Color.Black;
					e.BackgroundBrush = Brushes.Moccasin;
				}
			}
			else if (v is VisualRasterLayer)
			{
				var vl = v as VisualRasterLayer;

				if (!vl.IsVisibleInExtension())
				{
					e.TextColor = SystemColors.GrayText;
				}
			}
		}

		#endregion

		#region EVENTOS DE MENU

		/// <summary>
		/// Each menu handler re-raises its event with this control as sender, dropping the menu
		/// item that fired; the item's EventArgs are passed on unchanged.
		/// </summary>
		void OnZoomToVectorLayer(object sender, EventArgs e)
		{
			this.ZoomToVectorLayer(this, e);
		}

		void OnZoomToRasterLayer(object sender, EventArgs e)
		{
			this.ZoomToRasterLayer(this, e);
		}

		void OnLayerEnabledChanged(object sender, EventArgs e)
		{
			this.LayerEnabledChanged(this, e);
		}

		void OnSaveConfig(object sender, EventArgs e)
		{
			this.SaveConfig(this, e);
		}

		void OnSave(object sender, EventArgs e)
		{
			this.Save(this, e);
		}

		void OnSaveAs(object sender, EventArgs e)
		{
			this.SaveAs(this, e);
		}

		void OnExportToShape(object sender, System.EventArgs e)
		{
			this.ExportToShape(this, e);
		}

		void OnExportSelectionToShape(object sender, EventArgs e)
		{
			this.ExportSelectionToShape(this, e);
		}

		void OnExportToKML(object sender, System.EventArgs e)
		{
			this.ExportToKML(this, e);
		}

		void OnExportSelectionToKML(object sender, EventArgs e)
		{
			this.ExportSelectionToKML(this, e);
		}

		void OnExportToCroquisWKT(object sender, System.EventArgs e)
		{
			this.ExportToCroquisWKT(this, e);
		}

		void OnExportSelectionToCroquisWKT(object sender, EventArgs e)
		{
			this.ExportSelectionToCroquisWKT(this, e);
		}

		/// <summary>
		/// Protected, unlike its siblings, so subclasses can attach their own menu items to it.
		/// </summary>
		protected void OnLayerRemoved(object sender, EventArgs e)
		{
			this.LayerRemoved(this, e);
		}

		/// <summary>
		/// Used both for a single temporal layer and for a whole GrupoDCV group, as is
		/// OnChangeDateVectorLayer, so subscribers must check the selected node to tell which one
		/// was clicked.
		/// </summary>
		void OnLinkVectorLayer(object sender, EventArgs e)
		{
			this.LinkVectorLayer(this, e);
		}

		void OnChangeDateVectorLayer(object sender, EventArgs e)
		{
			this.ChangeDateVectorLayer(this, e);
		}
		#endregion

		#region WINDOWS

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// components also owns the context menu strip, so this disposes the menu together with
			// any designer components.
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		#region Windows Form Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.treeView = new Aga.Controls.Tree.TreeViewAdv();
            this.nodeControlVisible = new Aga.Controls.Tree.NodeControls.NodeCheckBox();
            this.nodeControlIcon = new Aga.Controls.Tree.NodeControls.NodeStateIcon();
            this.nodeControlTextBox = new Aga.Controls.Tree.NodeControls.NodeTextBox();
            this.SuspendLayout();
            // 
            // treeView
            // 
            this.treeView.AutoRowHeight = true;
            this.treeView.BackColor = System.Drawing.SystemColors.Window;
            this.treeView.Cursor = System.Windows.Forms.Cursors.Default;
            this.treeView.DefaultToolTipProvider = null;
            this.treeView.DisplayDraggingNodes = true;
            this.treeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeView.DragDropMarkColor = System.Drawing.Color.Black;
            this.treeView.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.treeView.HideSelection = true;
            this.treeView.LineColor = System.Drawing.SystemColors.ControlDarkDark;
            this.treeView.Location = new System.Drawing.Point(0, 0);
            this.treeView.Model = null;
            this.treeView.Name = "treeView";
            this.treeView.NodeControls.Add(this.nodeControlVisible);
            this.treeView.NodeControls.Add(this.nodeControlIcon);
            this.treeView.NodeControls.Add(this.nodeControlTextBox);
            this.treeView.SelectedNode = null;
            this.treeView.SelectionMode = Aga.Controls.Tree.TreeSelectionMode.Single;
            this.treeView.Size = new System.Drawing.Size(260, 500);
            this.treeView.TabIndex = 2;
            // 
            // nodeControlVisible
            // 
            this.nodeControlVisible.DataPropertyName = "VisibleState";
            this.nodeControlVisible.EditEnabled = true;
            this.nodeControlVisible.LeftMargin = 0;
            this.nodeControlVisible.ParentColumn = null;
            this.nodeControlVisible.ThreeState = true;
            // 
            // nodeControlIcon
            // 
            this.nodeControlIcon.DataPropertyName = "Icon";
            this.nodeControlIcon.LeftMargin = 4;
            this.nodeControlIcon.ParentColumn = null;
            this.nodeControlIcon.ScaleMode = Aga.Controls.Tree.ImageScaleMode.Clip;
            // 
            // nodeControlTextBox
            // 
            this.nodeControlTextBox.DataPropertyName = "Name";
            this.nodeControlTextBox.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.nodeControlTextBox.IncrementalSearchEnabled = true;
            this.nodeControlTextBox.LeftMargin = 2;
            this.nodeControlTextBox.ParentColumn = null;
            // 
            // ControlLayerConfigurator
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.treeView);
            this.Name = "ControlLayerConfigurator";
            this.Size = new System.Drawing.Size(260, 500);
            this.ResumeLayout(false);

        }

		#endregion

		private System.ComponentModel.IContainer components;
		private Aga.Controls.Tree.TreeViewAdv treeView;
		private Aga.Controls.Tree.NodeControls.NodeStateIcon nodeControlIcon;
		private Aga.Controls.Tree.NodeControls.NodeCheckBox nodeControlVisible;
		private Aga.Controls.Tree.NodeControls.NodeTextBox nodeControlTextBox;

		#endregion
	}
}
