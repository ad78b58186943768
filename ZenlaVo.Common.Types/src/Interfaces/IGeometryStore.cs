using System.Collections.Generic;
using ZenlaVo.Common.Types.Edit;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.Types.Interfaces
{
    //Igual que un Provider, pero pensado para guardar geometrias en distintos stores. Igual que la anterior.
    public interface IGeometryStore : IEditStepCapable
    {
        /// <summary>
        /// Being IEditStepCapable, a store can be registered with IUndoRedoManager to take part in
        /// undo and redo.
        /// </summary>
        string IDColumn { get; set; }
        LayerMetadata Metadata { get; }
        string Name { get; }
        int SRID { get; }
        bool Modified { get; }

        void Unload();
        GeometryEditOperations GetCurrentOperations();
        /// <summary>
        /// Returns an entity; callers should use the returned one rather than newEntity.
        /// </summary>
        IGeometryEntity CreateGeometry(IGeometryEntity newEntity);
        bool UpdateGeometry(IGeometryEntity entity);
        bool DeleteGeometry(IGeometryEntity entity);
        IList<IGeometryEntity> Merge(IList<IGeometryEntity> entities, bool mergeAdded); //Prepara una Ilist de entidades para guardar con el edit step manager, y si se indica, lo sincroniza internamente, guardando los steps realizados
        /// <summary>
        /// The single-entity overload has no mergeAdded flag.
        /// </summary>
        IGeometryEntity Merge(IGeometryEntity entity);
    }
}
