using System;
using System.Collections.Generic;
// Common Data
using ZenlaVo.Common.Types.Geometry;
// Common Framework
using ZenlaVo.Common.DinaMap.Data;

namespace ZenlaVo.Common.DinaMap.Interfaces.DocumentModel
{
	/// <summary>
	/// Interfaz a implementar por los programas que necesitan de un LayerGuia.
	/// Consta de un dataViewer que normalmente será una hoja DataGrid (Winforms)
	/// y un DataSourceQuery que mostrará todos los campos de la tabla (Cuarzo_Zona)
	/// DataSourceQuery es configurable para que se filtren los campos seleccionados,
	/// en el caso que interese mostrar todos los campos no seleccionados se dejarán los 
	/// campos seleccionados en blanco.
	/// Para mostrar la posición en el mapa del elemento seleccionado se necesitará por un lado la
	/// clave única de la entidad que contendrá la Cuarzo_Zona seleccionada, dicha clave única estará contenida
	/// en los 0 campos seleccionados. La entidad se seleccionará automáticamente en el mapa y ésta tendrá un tratamiento
	/// de entidad especial (se podrá configurar desde la Config del SubApplication) con lo que se mantendrá a múltiples zooms.
	/// </summary>
	public interface IGuideLayerManager
	{
		IDataSourceViewer DataViewer { get; }
		IDataSourceQuery Query { get; set; }
		/// <summary>
		/// CurrentLine indexes the rows counted by LineCount.
		/// </summary>
		int LineCount { get; }
		int CurrentLine { get; }
		int SelectionCount { get; }
		IList<IGeometryEntity> GetSelectedEntities();
		/// <summary>
		/// The parent and brother lookups each come as an entity list and as one combined shape.
		/// </summary>
		IList<IGeometryEntity> GetParentEntities(IGeometryEntity geometryEntity);
		IGeometryShape GetParentShape(IGeometryEntity geometryEntity);
		IList<IGeometryEntity> GetBrothersEntities(IGeometryEntity geometryEntity);
		IGeometryShape GetBrothersShape(IGeometryEntity geometryEntity);
		/// <summary>
		/// These move CurrentLine and raise SelectedEntitiesChanged when the selection changes.
		/// </summary>
		void SelectPrevLine();
		void SelectNextLine();
		void ZoomToSelection();
		void ClearSelection();
		/// <summary>
		/// Raised when the query data has been loaded into DataViewer.
		/// </summary>
		event EventHandler LoadedData;
		event EventHandler SelectedEntitiesChanged;
	}
}
