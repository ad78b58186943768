/*
 * Digitizes a polygon and merges it by union into the single selected entity of a writable,
 * polygonal, non-guide vector layer. CanEnable runs on layer, selection and metadata events and
 * caches the layer and its entity type as GeometryType. After the base class finishes digitizing,
 * OnEnded validates the drawn shape and unions it with the entity. When the layer forbids overlap,
 * it subtracts the neighbouring entities. It then rejects a multi-part result on a single-shape
 * layer, writes the new shape inside an undoable edit step and terminates the command.
 */
using System;

using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.DocumentModel.EventArguments;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.ViewOperations;
using ZenlaVo.Common.DinaMap.WinForms.CommandSupport;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Edit;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Edit
{
	public class CommandAddHole : CommandDigitizeGeometry
	{
		private static String MSG_Description;
		private static String MSG_GeometryIncomplete;
		private static String MSG_GeometryInvalid;
		private static String MSG_GeometryEmpty;
		private static String MSG_OperationInvalid;

		static CommandAddHole()
		{
			MSG_Description = "Añadir trozo: La tecla RETROCESO borra el último punto. Para terminar pulse INTRO o cierre el área";
			MSG_GeometryIncomplete = "La geometría creada no está completa";
			MSG_GeometryInvalid = "La geometría creada no es válida";
			MSG_GeometryEmpty = "La geometría creada es vacía";
			MSG_OperationInvalid = "La operación no se puede realizar.\n\n" +
				"El resultado de la fusión son {0} geometrías y la capa resultante no admite geometrías multi-shape.";
			MSG_AddHole = "Añadir trozo";
			Helpers.TranslateMessages<CommandAddHole>();
		}

		private readonly IUndoRedoManager undoRedoManager;
		private readonly IGeometryLibrary library;
		private readonly INotification notification;
		private readonly GeometryEdit geometryEdit;

		/// <summary>
		/// Cached by CanEnable and read by OnEnded, which therefore depends on CanEnable having run
		/// for the current layer.
		/// </summary>
		private VectorLayer layer;

		private static String MSG_AddHole;

		public CommandAddHole(IFramework framework, GeometryEdit geometryEdit)
			: base(framework)
		{
			undoRedoManager = framework.UndoRedoManager;
			library = framework.GeometryLibrary;
			notification = framework.Notification;
			this.geometryEdit = geometryEdit;
			CommandType = DinaMap.CommandSupport.CommandType.NeedsSelection;
			EnabledWithVisualization = true;
			Description = MSG_Description;
		}

		#region Eventos

		public override void OnSelectedVectorLayerChanged()
		{
			base.OnSelectedVectorLayerChanged();
			Enabled = CanEnable();
		}

		public override void OnSelectionChanged(SelectionEventArgs e)
		{
			base.OnSelectionChanged(e);
			Enabled = CanEnable();
		}

		public override void OnVectorLayerMetadataChanged(VectorLayerEventArgs e)
		{
			base.OnVectorLayerMetadataChanged(e);
			Enabled = CanEnable();
		}

		#endregion

		protected override Boolean CanEnable()
		{
			layer = Document.SelectedVectorLayer;
			if (Document.SelectedVisualization == null || layer == null || layer.Metadata == null)
			{
				return false;
			}
			if (layer == Document.GuideLayer)
			{
				return false;
			}
			// Sets the geometry the base class digitizes, and the type OnEnded requires the drawn
			// shape to have.
			GeometryType = layer.Metadata.EntityType;
			return !layer.Metadata.ReadOnly && geometryEdit.IsPolygonal(layer.Metadata.EntityType) && layer.Selection.Count == 1;
		}

		protected override void OnEnded()
		{
			base.OnEnded();
			// Rechecked because the selection can change while the user is digitizing.
			if (layer.Selection.Count != 1)
			{
				return;
			}
			IGeometryShape shape = GetShape();
			if (shape == null)
			{
				return;
			}
			// A drawn shape whose type differs from the layer's entity type is reported as
			// incomplete and discarded.
			if (shape.Type != GeometryType)
			{
				Util.ErrorMsg(MSG_GeometryIncomplete);
				return;
			}
			if (!library.IsValid(shape))
			{
				Util.ErrorMsg(MSG_GeometryInvalid);
				return;
			}
			if (shape.ShapeCount == 0)
			{
				Util.ErrorMsg(MSG_GeometryEmpty);
				return;
			}
			IGeometryEntity entity = layer.Selection[0];
			IGeometryShape newShape = geometryEdit.Union(entity.Shape, shape);
			// Stamps the union result with the SRID of the current viewer transformation.
			newShape.SRID = Trf.SRID;
			if (!layer.Metadata.CanOverlap)
			{
				// Removes the parts overlapping other entities of the layer, passing the edited
				// entity's ID to SubstractBrothers.
				newShape = geometryEdit.SubstractBrothers(layer, Trf, newShape, entity.ID);
			}
			if (newShape == null || newShape.IsEmpty)
			{
				Util.ErrorMsg(MSG_GeometryEmpty);
				return;
			}
			// For example, a union that yields 2 separate polygons on a layer that does not accept
			// multi-shape entity types is refused, and the count 2 is shown in the message.
			if (newShape.ShapeCount > 1 && !geometryEdit.IsMultiShape(layer.Metadata.EntityType))
			{
				Util.CriticalError(MSG_OperationInvalid, newShape.ShapeCount);
				return;
			}
			// The shape is assigned before the edit step opens; the step then records an Update of
			// the entity.
			geometryEdit.AssignShapeToEntity(layer, entity, newShape);
			using (IEditStep editStep = undoRedoManager.NewEditStep(MSG_AddHole))
			{
				try
				{
					GeometryEditOperations editOperations = new GeometryEditOperations();
					editOperations.Update(entity);
					// A false result or an exception cancels the edit step; the exception is
					// rethrown, and Terminate is reached only when the edit succeeds.
					if (!layer.PerformEditOperations(editOperations, notification))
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
			Terminate();
		}
	}
}
