using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.ViewOperations;
using ZenlaVo.Common.DinaMap.WinForms.CommandSupport;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Edit;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Edit
{
	/// <summary>
	/// Pega geometrías del portapapeles
	/// </summary>
	public class CommandClipboardPaste : CommandUI
	{
		private static string MSG_CantCopyAttribute = "Ocurrió un error en CommandClipboardPaste al copiar el atributo {0}";
		private static string MSG_PasteFromClipboard = "Pegar del portapapeles";
		private static string MSG_PastingGeometry = "Pegando geometría {0} / {1}";

		protected readonly IUndoRedoManager undoRedoManager;
		protected readonly INotification notification;
		protected readonly IStatusMessage statusMessage;
		private readonly GeometryEdit geometryEdit;
		protected VectorLayer layer;

		/// <summary>
		/// List order is priority: the first format present on the clipboard is the one pasted.
		/// </summary>
		public static readonly List<string> PasteableFormats = 
			new List<string>{"WKTLIST", DinaNetParser.ClipboardDinaNetName}; // orden del vector significa prioridad

		static CommandClipboardPaste()
		{
			Helpers.TranslateMessages<CommandClipboardPaste>();
		}

		public CommandClipboardPaste(
			IFramework framework, 
			GeometryEdit geometryEdit)
			: base(framework)
		{
			undoRedoManager = framework.UndoRedoManager;
			notification = framework.Notification;
			statusMessage = framework.StatusMessage;

			this.geometryEdit = geometryEdit;

			EnabledWithVisualization = true;
		}

		public override void OnSelectedVectorLayerChanged()
		{
			layer = Document.SelectedVectorLayer;

			base.OnSelectedVectorLayerChanged();
			Enabled = CanEnable();
		}

		public override void OnUserDataChanged(object userData)
		{
			base.OnUserDataChanged(userData);
			if (userData is EditOperation &&
				((EditOperation)userData) == EditOperation.Nothing)
				Enabled = CanEnable();
		}

		protected override bool CanEnable()
		{
			return (layer != null) &&
					(layer.Metadata != null) &&
					(!layer.Metadata.ReadOnly) &&
					HasPasteableData();
		}

		/// <summary>
		/// Devuelve true si hay datos pegables en el clipboard.
		/// Notar que esto no garantiza que el dato haya sido puesto por nosotros o que tenga el formato adecuado.
		/// Ya que esto se ejecuta cada vez que se selecciona una capa, el realizar operaciones complejas de parseo
		/// de los datos podría volver lenta esta operación, cuando no necesariamente es así.
		/// Al pegar los datos se realiza un parseo completo y se determina si acaso tenemos o no los datos
		/// adecuados.
		/// </summary>
		/// <returns></returns>
		protected static bool HasPasteableData()
		{
			// Only checks that some known format is present; the full parse happens at paste time,
			// because this runs on every layer change and must stay cheap.
			bool result = PasteableFormats.Exists(Clipboard.ContainsData);

			// si los datos son nuestros intentar parsearlos para saber si sí tenemos algo
			if (result)
			{
				// orden del vector significa prioridad, 
				// sólo si se quiere pegar en formato DinaNet hacer un parseo para ver si
				// tenemos geometrías pegables
				var format = PasteableFormats.Find(Clipboard.ContainsData);
				// Find returns the first present format in list order, so "WKTLIST" wins over
				// DinaNet when both are on the clipboard; only the DinaNet case is parsed further.
				if (format == DinaNetParser.ClipboardDinaNetName)
				{
					object data = Clipboard.GetData(format);
					if (data != null)
						result = DinaNetParser.HasDinaNetData(data.ToString());
				}

			}

			return result; 
		}

		public override void OnActivated()
		{
			base.OnActivated();

			if (!HasPasteableData())
				return;

			var entityList = GetEntities();
			Do(entityList);
		}

		protected virtual void Do(SerializableGeometryEntityList entityList)
		{
			string msg = MSG_PasteFromClipboard;
			using (NotificationRegion region = notification.Begin(msg))
			{
				// obtener operaciones de edición
				GeometryEditOperations editOperations = new GeometryEditOperations();
				int i = 0;
				foreach (SerializableGeometryEntity serialEntity in entityList.Entities)
				{
					// The counter is 1-based for display, e.g. "3 / 10" for the third of ten
					// entities.
					region.SendMessage(string.Format(MSG_PastingGeometry, ++i, entityList.Entities.Count));
					// Cancelling here returns before any undo step exists, so the layer is left
					// untouched.
					if (region.Cancelled)
						return;

					var geometry = geometryEdit.ParseWkt(serialEntity.Wkt);
					geometry.SRID = serialEntity.SRID;

					// recortar las geometrías con las que traslapa
					if (!layer.Metadata.CanOverlap)
						geometry = geometryEdit.SubstractBrothers(layer, Trf, geometry, 0);


					// Subtracting overlapping neighbours can consume the whole shape; a null or
					// empty result is skipped rather than created.
					if (geometry != null && !geometry.IsEmpty)
					{
						GeometryEntity entity = new GeometryEntity(geometry, layer.Metadata);
						CopyAttributes(serialEntity, entity);
						geometryEdit.CreateGeometry(editOperations, layer, entity);
					}
				} // foreach


				// salir si no hay nada que hacer, 
				// a esta altura si no hay nada es por entidades que traslapan no creadas
				if (editOperations.Changes == 0)
					return;


				// crear paso con las operaciones de edición
				using (IEditStep step = undoRedoManager.NewEditStep(msg))
				{
					try
					{
						// pedir al documento que realice la edición como ha sido pedida
						// parar la operación si el cliente cancela el proceso
						if (!layer.PerformEditOperations(editOperations, notification))
						{
							// A false result means the user cancelled; cancelling the step keeps a
							// partial edit out of the undo history.
							step.Cancel();
							return;
						}
					}
					catch
					{
						// Any exception also cancels the step before rethrowing, so a failed edit
						// leaves no undo entry.
						step.Cancel();
						throw;
					}
				}

				statusMessage.SendMessage(editOperations.ToString());
			}
		}


		protected void CopyAttributes(SerializableGeometryEntity serialEntity, IGeometryEntity entity)
		{
			// copiar cada atributo en SerializableGeometryEntity
			foreach (SerializableAttribute attribute in serialEntity.Attributes)
			{
				string tableName;
				// A "table.column" name is split at the first dot; a name without a dot yields an
				// empty table name.
				string column = GetAttributeName(attribute, out tableName);

				// obtener info de la columna en la capa donde se pega
				int index = layer.Metadata.IndexOfAttribute(column);
				// Attributes with no matching column in the target layer are ignored.
				if (index != -1)
				{
					AttributeInfo info = layer.Metadata.AttributeInfos[index];
					if (CanCopy(attribute, info))
					{
						try
						{
							// asignar (copiar) el valor, convertirlo de ser necesario
							object convertedValue = Convert.ChangeType(attribute.Value, info.Type);
							entity.Attributes[index] = convertedValue;
						}
						catch (Exception ex)
						{
							// Only conversion failures are swallowed; any other exception aborts
							// the whole paste.
							if (ex is FormatException ||
								ex is InvalidCastException ||
								ex is OverflowException)
							{
								// casos en los que excluimos el atributo/columna problematico
								string msg = string.Format(MSG_CantCopyAttribute, column);
								Framework.Logger.Log(msg, ex);
							}
							else
								throw;
						}
					}
				}
			}
		}

		protected static string GetAttributeName(SerializableAttribute attribute, out string tableName)
		{
			string result = attribute.Name;
			tableName = string.Empty;
			int i = result.IndexOf('.');
			if (i != -1)
			{
				tableName = result.Substring(0, i);
				result = result.Substring(i + 1);
			}
			return result;
		}

		protected virtual bool CanCopy(SerializableAttribute fromAttribute, AttributeInfo toAttribute)
		{
			// sólo los que se pueden copiar
			return toAttribute.CanCopy;
		}

		/// <summary>
		/// Obtiene las SerializableGeometryEntity pegables en el clipboard
		/// </summary>
		/// <returns></returns>
		protected static SerializableGeometryEntityList GetEntities()
		{
			// orden del vector significa prioridad
			var format = PasteableFormats.Find(Clipboard.ContainsData);

			// Called only after HasPasteableData returned true, so a format is found here.
			string data = Clipboard.GetData(format).ToString();
			if (format == DinaNetParser.ClipboardDinaNetName)
			{
				return GetDinaNetEntities(data);
			}
			
			return SerializableGeometryEntityList.Deserialize(data);
		}

		private static SerializableGeometryEntityList GetDinaNetEntities(string data)
		{
			var parser = new DinaNetParser(data);

			SerializableGeometryEntityList serialList = new SerializableGeometryEntityList();
			serialList.Entities = parser.GetEntities();
			return serialList;

		}

	}
}
