using System.Collections.Generic;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.Types.Edit
{
    /// <summary>
    /// Tipo de geometrías añadidas
    /// </summary>
    public class GeometryEditOperations
    {
        public static string MSG_GeometriesCreated = "entidades geométricas creadas";
        public static string MSG_GeometriesDeleted = "entidades geométricas borradas";
        public static string MSG_GeometriesUpdated = "entidades geométricas actualizadas";
        public static string MSG_NoChanges = "No se han realizado cambios";

        private readonly List<IGeometryEntity> created;
        private readonly List<IGeometryEntity> deleted;
        private readonly List<IGeometryEntity> updated;

        static GeometryEditOperations()
        {
            // Runs once before the type is first used. The MSG_ fields are plain static fields,
            // not constants, so their text may change here.
            Helpers.TranslateMessages<GeometryEditOperations>();
        }

        /// <summary>
        /// Constructor de la clase <see cref="GeometryEditOperations"/>
        /// </summary>
        public GeometryEditOperations()
        {
            created = new List<IGeometryEntity>();
            deleted = new List<IGeometryEntity>();
            updated = new List<IGeometryEntity>();
        }

        /// <summary>
        /// Constructor de la clase <see cref="GeometryEditOperations"/>
        /// </summary>
        public GeometryEditOperations(IEnumerable<IGeometryEntity> created, IEnumerable<IGeometryEntity> deleted, IEnumerable<IGeometryEntity> updated)
            : this()
        {
            // Null sequences are skipped, but null items inside a sequence are kept. The copy
            // constructor also ends here: it copies the items of the other object's lists, so both
            // objects share the entities but not the lists.
            AddNew(created);
            Delete(deleted);
            Update(updated);
        }

        /// <summary>
        /// Constructor de la clase <see cref="GeometryEditOperations"/>
        /// </summary>
        public GeometryEditOperations(GeometryEditOperations other)
            : this(other.Created, other.Deleted, other.Updated)
        {
        }

        /// <summary>
        /// ToString
        /// </summary>
        public override string ToString()
        {
            // Parts appear in the order created, deleted, updated, each only when its count is
            // above zero, joined by ", ". Example: 2 created and 1 updated gives "2 entidades
            // geométricas creadas, 1 entidades geométricas actualizadas".
            var res = string.Empty;
            if (created.Count > 0)
            {
                if (!string.IsNullOrEmpty(res))
                {
                    res += ", ";
                }
                res += created.Count + " " + MSG_GeometriesCreated;
            }
            if (deleted.Count > 0)
            {
                if (!string.IsNullOrEmpty(res))
                {
                    res += ", ";
                }
                res += deleted.Count + " " + MSG_GeometriesDeleted;
            }
            if (updated.Count > 0)
            {
                if (!string.IsNullOrEmpty(res))
                {
                    res += ", ";
                }
                res += updated.Count + " " + MSG_GeometriesUpdated;
            }
            // With no changes at all the text is MSG_NoChanges.
            if (string.IsNullOrEmpty(res))
            {
                res = MSG_NoChanges;
            }
            return res;
        }

        /// <summary>
        /// Obtiene una lista con los objetos geométricos que se han creado
        /// </summary>
        public IList<IGeometryEntity> Created
        {
            // The live list is returned, so callers that add or remove items change this object.
            get { return created; }
        }
        /// <summary>
        /// Obtiene una lista con los objetos geométricos que se han borrado 
        /// </summary>
        public IList<IGeometryEntity> Deleted
        {
            get { return deleted; }
        }
        /// <summary>
        /// Obtiene una lista con los objetos geométricos que se han modificado
        /// </summary>
        public IList<IGeometryEntity> Updated
        {
            get { return updated; }
        }

        /// <summary>
        /// Obtiene el número de cambios
        /// </summary>
        public int Changes
        {
            // An entity present in more than one list is counted once per list.
            get { return created.Count + deleted.Count + updated.Count; }
        }

        /// <summary>
        /// Añade un nuevo objeto geométrico
        /// </summary>
        public void AddNew(IGeometryEntity entity)
        {
            // A null entity is ignored rather than recorded.
            if (entity == null)
            {
                return;
            }
            created.Add(entity);
        }

        /// <summary>
        /// Añade un rango de nuevos objetos geométricos
        /// </summary>
        public void AddNew(IEnumerable<IGeometryEntity> entities)
        {
            if (entities == null)
            {
                return;
            }
            created.AddRange(entities);
        }

        /// <summary>
        /// Borra un objeto geométrico
        /// </summary>
        public void Delete(IGeometryEntity entity)
        {
            if (entity == null)
            {
                return;
            }
            deleted.Add(entity);
        }

        /// <summary>
        /// Borra un rango de objetos geométricos
        /// </summary>
        public void Delete(IEnumerable<IGeometryEntity> entities)
        {
            if (entities == null)
            {
                return;
            }
            deleted.AddRange(entities);
        }

        /// <summary>
        /// Actualiza objetos geométricos
        /// </summary>
        public void Update(IGeometryEntity entity)
        {
            if (entity == null)
            {
                return;
            }
            updated.Add(entity);
        }

        /// <summary>
        /// Actualiza un rango de objetos geométricos
        /// </summary>
        public void Update(IEnumerable<IGeometryEntity> entities)
        {
            if (entities == null)
            {
                return;
            }
            updated.AddRange(entities);
        }
    }
}
