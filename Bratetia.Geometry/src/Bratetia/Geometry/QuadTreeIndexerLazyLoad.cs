using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.SqlServer.Types;

namespace Bratetia.Geometry
{
    //--------------------------------------------------------------------------------
    /// <summary>
    /// El QuadtreeIndexer también ofrece soporte para tener varios arboles cuyos elementos de los nodos terminales
    /// apuntan a otro objeto (con sus atributos, su geometría, etc). Puede ser un fichero de shape que se carga de forma
    /// progresiva tambien.
    /// </summary>
    //--------------------------------------------------------------------------------
    //QuadTreeIndexerLazyLoad de momento queda para la posteridad
    //como un bonito ejemplo de uso del QuadTreeIndexerEx2. Pero ya no se usa
    //ni se mantiene.
    public class QuadTreeIndexerLazyLoad
    {
        // delegado para obtener la geometria a partir del aguno objeto que funcione como clave
        public delegate IIndexable GetLazyLoadGeometry(object idGeom, object additionalArgument);
        //public es necesario invocarlo desde otros procesos. Hay que jugar con las
        //visibilidades de los objetos
        internal GetLazyLoadGeometry LazyLoader;
        /// <summary>
        /// Passed unchanged to LazyLoader on every call.
        /// </summary>
        internal object LazyLoadArgument;

        /// <summary>
        /// The stored item is the id itself, so queries return ids that are then turned into
        /// geometries.
        /// </summary>
        internal QuadTreeIndexerEx2<object> Index;

        public QuadTreeIndexerLazyLoad(XBox worldRect, int hashCapacity,
            GetLazyLoadGeometry getLazyLoadGeometry, object lazyLoadAddArgument)
        {
            Index = new QuadTreeIndexerEx2<object>(worldRect, hashCapacity);
            LazyLoader = getLazyLoadGeometry;
            LazyLoadArgument = lazyLoadAddArgument;
        }

        public static QuadTreeIndexerLazyLoad Factory(DataTable dt, int hashCapacity, long idLayer,
            GetLazyLoadGeometry getLazyLoadGeometry, object lazyLoadAddArgument)
        {
            XBox wordlRect = QuadTreeIndexerEx2<object>.BoundsFromTable(dt);
            // The hash capacity is the row count plus a small margin.
            QuadTreeIndexerLazyLoad qt = new QuadTreeIndexerLazyLoad(wordlRect, dt.Rows.Count + 10, getLazyLoadGeometry, lazyLoadAddArgument);

            // Only XMIN is checked; a missing YMIN, XMAX or YMAX fails later inside the loop.
            int xminpos = dt.Columns.IndexOf("XMIN");
            if (xminpos < 0)
                throw new ArgumentException("Invalid DataTable", "XMIN");

            int id_geompos = dt.Columns.IndexOf("ID_GEOMETRIA");
            if (id_geompos < 0)
                throw new ArgumentException("Invalid DataTable", "XMIN");


            Int64 id;
            XBox tmp;
            for (int i = 0; i < dt.Rows.Count; ++i)
            {
                DataRow dr = dt.Rows[i];
                // Deleted rows are skipped because their current values cannot be read.
                if (dr.RowState == DataRowState.Deleted)
                    continue;

                tmp = new XBox(Convert.ToDouble(dr["XMIN"]),
                          Convert.ToDouble(dr["YMIN"]),
                          Convert.ToDouble(dr["XMAX"]),
                          Convert.ToDouble(dr["YMAX"]));

                // Ids are always stored as Int64, so lookups must pass a long.
                id = Convert.ToInt64(dt.Rows[i][id_geompos]);

                qt.Insert(tmp, id);
            }

            return qt;
        }

        public void Insert(XBox geomBox, object idGeom)
        {
            // The id serves as both the item and the key.
            this.Index.Insert(idGeom, geomBox, idGeom);
        }

        /// <summary>
        /// Recreates the actual geometries of the items overlapping the given box.
        /// </summary>
        /// <param name="Rect"></param>
        /// <returns></returns>
        public List<IIndexable> Overlapping(XBox Rect)
        {
            List<object> idgeom_list = this.Index.Overlapping(Rect);
            //recrear objetos
            return reCreateObjects(idgeom_list);
        }
        /// <summary>
        /// Recreates the actual geometries of the items overlapping the bounds of the given item.
        /// </summary>
        /// <param name="ig"></param>
        /// <returns></returns>
        public List<IIndexable> Overlapping(IIndexable ig)
        {
            XBox Rect = new XBox(ig.X1, ig.Y1, ig.X2, ig.Y2);
            return Overlapping(Rect);
        }

        public List<IIndexable> Overlapping(XPoint p, ref GeometryCollection ItemsList)
        {
            List<object> idgeom_list = this.Index.Overlapping(p);
            //recrear objetos
            return reCreateObjects(idgeom_list);
        }

        public IIndexable GetItems(object idGeom)
        {
            // The index result is discarded; the geometry always comes from the loader, even for
            // ids not in the index.
            this.Index.GetItems(idGeom);
            return this.LazyLoader(idGeom, LazyLoadArgument);
        }

        public List<IIndexable> GetAllItems()
        {
            List<object> idgeom_list = this.Index.GetAllItems();
            //recrear objetos
            return reCreateObjects(idgeom_list);
        }

        public void Reindex(IIndexable geom, object idGeom)
        {
            XBox bx = new XBox(geom.X1, geom.Y1, geom.X2, geom.Y2);
            this.Index.Reindex(idGeom, bx, idGeom);
        }


        public void Disconect(object idGeom)
        {
            this.Index.Disconect(idGeom);
        }

        private List<IIndexable> reCreateObjects(List<object> idGeom_list)
        {
            List<IIndexable> li = new List<IIndexable>(idGeom_list.Count);
            foreach (object idGeom in idGeom_list)
            {
                // One loader call per hit; nothing is cached, so repeated queries reload the same
                // geometries.
                IIndexable geom = this.LazyLoader(idGeom, this.LazyLoadArgument);
                li.Add(geom);
            }
            return li;
        }
    }
}
