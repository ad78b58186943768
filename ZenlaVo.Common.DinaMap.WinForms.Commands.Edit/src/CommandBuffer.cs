/*
 * Buffers the single selected polygonal entity through a modeless FormBufferConfig window.
 * Activation fills the form from the buffer preferences and shows it. Form events recheck whether
 * buffering is possible, and its GenerateBuffer event does the work: it saves the form values to
 * preferences and buffers the shape. It then handles overlap with neighbouring entities by
 * invading or subtracting them, and updates the original entity or creates a new one in the same
 * or another layer within an undoable edit step. The command button stays disabled while the form
 * is open, and document and layer events refresh the form's layer list only while it is visible.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.DocumentModel.EventArguments;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.Preferences;
using ZenlaVo.Common.DinaMap.ViewOperations;
using ZenlaVo.Common.DinaMap.WinForms.CommandSupport;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Edit;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Edit
{
	public class CommandBuffer : CommandUI
	{
		private static String MSG_Description;
		private static String MSG_BufferingGeometries;
		private static String MSG_UpdatingGeometries;
		private static String MSG_GeometryEmpty;
		private static String MSG_UndefinedDestLayer;

		static CommandBuffer()
		{
			MSG_Description = "Genera un buffer sobre la geometría seleccionada";
			MSG_BufferingGeometries = "Generación de búffer";
			MSG_UpdatingGeometries = "Actualizando geometrías";
			MSG_GeometryEmpty = "La geometría creada es vacía";
			MSG_UndefinedDestLayer = "Capa de destino no definida";
			Helpers.TranslateMessages<CommandBuffer>();
		}

		#region Campos privados

		private readonly IUndoRedoManager undoRedoManager;
		private readonly INotification notification;
		private readonly GeometryEdit geometryEdit;
		private readonly FormBufferConfig form;
		private VectorLayer destLayer;
		/// <summary>
		/// Recomputed on every buffer as 1% of the absolute distance.
		/// </summary>
		private Double tolerance = 1;

		#endregion

		#region Config

		/// <summary>
		/// The Distance, InvadeBrothers and GeometryDestination properties read and write this
		/// object, so the form values persist between uses.
		/// </summary>
		private CommandBufferPreferences BufferPrefs
		{
			get
			{
				return Framework.PreferencesManager.Preferences.Commands.Buffer;
			}
		}

		private Double Distance
		{
			get
			{
				return BufferPrefs.Distance;
			}
			set
			{
				BufferPrefs.Distance = value;
			}
		}

		private Boolean InvadeBrothers
		{
			get
			{
				return BufferPrefs.InvadeBrothers;
			}
			set
			{
				BufferPrefs.InvadeBrothers = value;
			}
		}

		private BufferGeometryDestination GeometryDestination
		{
			get
			{
				return BufferPrefs.GeometryDestination;
			}
			set
			{
				BufferPrefs.GeometryDestination = value;
			}
		}

		#endregion

		public CommandBuffer(IFramework framework, GeometryEdit geometryEdit)
			: base(framework)
		{
			undoRedoManager = framework.UndoRedoManager;
			notification = framework.Notification;
			this.geometryEdit = geometryEdit;
			EnabledWithVisualization = true;
			Description = MSG_Description;
			form = new FormBufferConfig(Document, geometryEdit);
			// Disables the command while the form is shown and re-enables it when the form closes,
			// so activation cannot open it twice.
			form.VisibleChanged += (a, b) => Enabled = !form.Visible;
			form.GeometryDestinationChanged += (a, b) => SetEnabled();
			form.DestinationLayerChanged += (a, b) => SetEnabled();
			form.GenerateBuffer += (a, b) => GenerateBuffer();
		}

		#region Eventos

		public override void OnDocumentCreated()
		{
			base.OnDocumentCreated();
			if (form.Visible)
			{
				SetLayers();
			}
		}

		public override void OnDocumentLoaded()
		{
			base.OnDocumentLoaded();
			if (form.Visible)
			{
				SetLayers();
			}
		}

		public override void OnVectorLayerAdded(VectorLayerEventArgs e)
		{
			base.OnVectorLayerAdded(e);
			// No refresh while the document is loading settings.
			if (!Document.LoadingSettings && form.Visible)
			{
				SetLayers();
			}
		}

		public override void OnVectorLayerRemoved(VectorLayerEventArgs e)
		{
			base.OnVectorLayerRemoved(e);
			if (form.Visible)
			{
				SetLayers();
			}
		}

		public override void OnVectorLayerNameChanged(VectorLayerEventArgs args)
		{
			base.OnVectorLayerNameChanged(args);
			if (form.Visible)
			{
				SetLayers();
			}
		}

		public override void OnVectorLayerDateChanged(VectorLayerEventArgs args)
		{
			base.OnVectorLayerDateChanged(args);
			if (form.Visible)
			{
				SetLayers();
			}
		}

		public override void OnSelectedVectorLayerChanged()
		{
			base.OnSelectedVectorLayerChanged();
			SetEnabled();
		}

		public override void OnSelectionChanged(SelectionEventArgs e)
		{
			base.OnSelectionChanged(e);
			SetEnabled();
		}

		public override void OnVectorLayerMetadataChanged(VectorLayerEventArgs e)
		{
			base.OnVectorLayerMetadataChanged(e);
			if (form.Visible)
			{
				SetLayers();
				SetEnabled();
			}
		}

		#endregion

		public override void OnActivated()
		{
			base.OnActivated();
			if (form.Visible)
			{
				// Activating again while the form is open keeps the user's current form values.
				return;
			}
			form.Distance = Distance;
			form.InvadeBrothers = InvadeBrothers;
			form.GeometryDestination = GeometryDestination;
			form.UpdateLayers();
			// The saved layer name is looked up only when no destination layer is held yet;
			// afterwards the field takes precedence.
			if (destLayer == null && !String.IsNullOrEmpty(BufferPrefs.DestLayer))
			{
				destLayer = Document.SearchVectorLayer(BufferPrefs.DestLayer);
			}
			if (destLayer != null)
			{
				form.DestinationLayer = destLayer;
			}
			form.Show(Form.ActiveForm);
			SetEnabled();
		}

		/// <summary>
		/// Same layer refresh as OnActivated, without resetting the form values.
		/// </summary>
		private void SetLayers()
		{
			form.UpdateLayers();
			if (destLayer == null && !String.IsNullOrEmpty(BufferPrefs.DestLayer))
			{
				destLayer = Document.SearchVectorLayer(BufferPrefs.DestLayer);
			}
			if (destLayer != null)
			{
				form.DestinationLayer = destLayer;
			}
		}

		private void SetEnabled()
		{
			// Nothing is updated while the form is hidden.
			if (form.Visible)
			{
				form.SetEnabled(CanOperate());
			}
		}

		private Boolean CanOperate()
		{
			if (Document.SelectedVisualization == null)
			{
				return false;
			}
			VectorLayer srcLayer = Document.SelectedVectorLayer;
			if (srcLayer == null || srcLayer.Metadata == null || !geometryEdit.IsPolygonal(srcLayer.Metadata.EntityType) || srcLayer.Selection.Count != 1)
			{
				return false;
			}
			// Side effect: this stores the form's destination choice in the preferences, and in
			// the other-layer branch it also caches the form's destination layer in destLayer.
			GeometryDestination = form.GeometryDestination;
			// Writing into the source layer needs it writable and not the guide layer; writing
			// into another layer needs that layer writable, polygonal and not the guide layer.
			if (GeometryDestination == BufferGeometryDestination.ModifyOriginalGeometry || GeometryDestination == BufferGeometryDestination.NewGeometryInSameLayer)
			{
				if (srcLayer.Metadata.ReadOnly || srcLayer == Document.GuideLayer)
				{
					return false;
				}
			}
			else
			{
				destLayer = form.DestinationLayer;
				if (destLayer == null || destLayer.Metadata == null || destLayer.Metadata.ReadOnly || !geometryEdit.IsPolygonal(destLayer.Metadata.EntityType) || destLayer == Document.GuideLayer)
				{
					return false;
				}
			}
			return true;
		}

		private void GenerateBuffer()
		{
			Distance = form.Distance;
			InvadeBrothers = form.InvadeBrothers;
			GeometryDestination = form.GeometryDestination;
			VectorLayer srcLayer = Document.SelectedVectorLayer;
			destLayer = (GeometryDestination == BufferGeometryDestination.NewGeometryInOtherLayer) ? form.DestinationLayer : srcLayer;
			// A zero distance does nothing, silently and before the destination is checked.
			if (Distance == 0)
			{
				return;
			} else if (destLayer == null) {
				Util.ErrorMsg(MSG_UndefinedDestLayer);
				return;
			}
			// Guardar la capa destino seleccionada
			BufferPrefs.DestLayer = destLayer.LayerName;
			// Persists the distance, invade flag, destination and layer name set above.
			Framework.PreferencesManager.SavePreferences();
			// Takes the first selected entity; CanOperate, passed to form.SetEnabled, requires
			// exactly one.
			IGeometryEntity geo = srcLayer.Selection.GetEntities()[0];
			GeometryEditOperations editOperations = new GeometryEditOperations();
			IList<IGeometryEntity> entities;
			using (notification.Begin(MSG_BufferingGeometries))
			{
				// For example, a distance of -20 gives a tolerance of 0.2; negative distances are
				// allowed through Math.Abs.
				tolerance = Math.Abs(Distance*0.01);
				IGeometryShape shape = geometryEdit.Buffer(srcLayer, geo, Distance, tolerance);
				if (shape == null || shape.IsEmpty)
				{
					Util.ErrorMsg(MSG_GeometryEmpty);
					return;
				}
				// El guardo no admite solapamientos o la guía sólo trata líneas
				if (destLayer.Metadata.CanOverlap == false || destLayer == Document.GuideLayer)
				{
					// ID passed to the neighbour pass: the original entity's ID when it is being
					// modified, otherwise 0.
					Int64 id = 0;
					if (GeometryDestination == BufferGeometryDestination.ModifyOriginalGeometry)
					{
						id = geo.ID;
					}
					if (InvadeBrothers)
					{
						// Receives editOperations, so the changes it records to neighbours are
						// applied in the same edit step as the buffer.
						geometryEdit.InvadeBrothers(editOperations, destLayer, Trf, shape, id);
					}
					else
					{
						shape = geometryEdit.SubstractBrothers(destLayer, Trf, shape, id);
						if (shape == null || shape.IsEmpty)
						{
							Util.ErrorMsg(MSG_GeometryEmpty);
							return;
						}
					}
				}
				if (GeometryDestination == BufferGeometryDestination.ModifyOriginalGeometry)
				{
					// Both branches return the affected entities, used below to select the result.
					entities = geometryEdit.UpdateGeometry(editOperations, destLayer, geo, shape);
				}
				else
				{
					entities = geometryEdit.CreateGeometry(editOperations, destLayer, srcLayer, shape, geo.Attributes);
				}
			}
			// Applied after the notification scope has closed; a false result or an exception
			// cancels the step, and the exception is rethrown.
			using (IEditStep editStep = undoRedoManager.NewEditStep(MSG_UpdatingGeometries))
			{
				try
				{
					if (!destLayer.PerformEditOperations(editOperations, notification))
					{
						editStep.Cancel();
						return;
					}
				}
				catch
				{
					editStep.Cancel();
					throw;
				}
			}
			// Modifying refreshes the source selection; a new geometry makes the destination the
			// selected layer and selects the created entities.
			if (GeometryDestination == BufferGeometryDestination.ModifyOriginalGeometry)
			{
				srcLayer.Selection.RefreshSelection();
			}
			else if (entities != null && entities.Count > 0)
			{
				Document.SelectedVectorLayer = destLayer;
				destLayer.Selection.AddRange(entities, true);
			}
		}
	}
}
