using System;
using ZenlaVo.Common.DinaMap.DocumentModel.EventArguments;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.ViewOperations;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Edit;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Edit
{
	/// <summary>
	/// Pega los atributos(sólo atributos) de una geometría en el clipboard en 
	/// las geometrías seleccionadas, los atributos incompatibles se ignoran
	/// </summary>
	public class CommandClipboardPasteAttributes : CommandClipboardPaste
	{
		private static string MSG_Description = "Pega los atributos del portapapeles";
		private static string MSG_PastingAttributes = "Pegando atributos";

		static CommandClipboardPasteAttributes()
		{
			Helpers.TranslateMessages<CommandClipboardPasteAttributes>();
		}

		public CommandClipboardPasteAttributes(
			IFramework framework, 
			GeometryEdit geometryEdit)
			: base(framework, geometryEdit)
		{
			Description = MSG_Description;
		}

		protected override bool CanCopy(SerializableAttribute fromAttribute, AttributeInfo toAttribute)
		{
			bool canCopy = base.CanCopy(fromAttribute, toAttribute);
			if (canCopy)
			{
				// siempre puede copiar entre capas iguales, en otro caso sólo a atributos escribibles
				string tableName;
				GetAttributeName(fromAttribute, out tableName);
				// A matching table name means the attributes came from this same layer, so
				// read-only columns may be copied too.
				canCopy = tableName.Equals(layer.InternalName, StringComparison.CurrentCultureIgnoreCase) ||
							!toAttribute.ReadOnly;
			}
			return canCopy;
		}


		protected override bool CanEnable()
		{
			// Needs a selection and at least one attribute column, since this command only writes
			// attributes onto existing entities.
			return base.CanEnable() && 
					(layer.Metadata.AttributeInfos.Length != 0) &&
					(layer.Selection.Count > 0);
		}



		protected override void Do(SerializableGeometryEntityList entityList)
		{
			// notificar comienzo de operaciones
			using (notification.Begin(MSG_PastingAttributes))
			{
				// abrir operación undo/redo
				using (IEditStep step = undoRedoManager.NewEditStep(MSG_PastingAttributes))
				{
					try
					{
						// obtener la geometría serializada de donde se cogen los atributos
						SerializableGeometryEntity serialEntity = entityList.Entities[0];

						GeometryEditOperations editOperations = new GeometryEditOperations();
						// para cada entidad seleccionada pegarle los primeros atributos
						foreach (IGeometryEntity entity in layer.Selection.GetEntities())
						{
							// Every selected entity gets the same values and is queued as an
							// update, even if no column was copyable.
							CopyAttributes(serialEntity, entity);
							editOperations.Update(entity);
						}

						if (!layer.PerformEditOperations(editOperations, notification))
						{
							step.Cancel();
							return;
						}

						statusMessage.SendMessage(editOperations.ToString());
					}
					catch
					{
						step.Cancel();
						throw;
					}
				}
			}

			// Runs only when the edit completed; the returns on cancel skip clearing the
			// selection.
			Terminate();
			layer.Selection.Clear();
		}

		public override void OnSelectionChanged(SelectionEventArgs e)
		{
			base.OnSelectionChanged(e);
			// Selection and metadata both affect CanEnable, so the enabled state is refreshed on
			// each change.
			Enabled = CanEnable();
		}

		public override void OnVectorLayerMetadataChanged(VectorLayerEventArgs e)
		{
			base.OnVectorLayerMetadataChanged(e);
			Enabled = CanEnable();
		}
	}
}
