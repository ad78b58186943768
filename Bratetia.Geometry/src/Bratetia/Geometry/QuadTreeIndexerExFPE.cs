using System;
using System.Data.SqlTypes;
using System.Collections.Generic;
using System.Collections;
using Microsoft.SqlServer.Types;
using Indexing;

namespace Bratetia.Geometry
{
    //--------------------------------------------------------------------------------
    /// <summary>
    /// Esta versión del QuadTreeIndexer no tiene el backgroundAsynInserting.
    /// (por ser ya skinny parece que no le es tan necesario).
    /// En su lugar hay una referencia hashtable para acceder directamente a PRectWbg
    /// y que los Reindex y Disconnect no tengan que recorrer el arbol.
    /// </summary>
    public class QuadTreeIndexerExFPE<T> where T : IIsPoint
    {
        /// <summary>
        /// Root node; replaced whenever Resize grows the world, so references taken before an
        /// Insert may point at a discarded tree.
        /// </summary>
        internal PointQuadNode<T> Tree;
        double optimusRectSize = -1;
        /// <summary>
        /// Maps each identifier to its PointEntry so Disconect and Reindex can reach the owning
        /// node without walking the tree.
        /// </summary>
        protected Hashtable hshIdGeom;
        /// <summary>
        /// Next identifier handed out when Insert receives a null id; starts at 1 and only
        /// increases.
        /// </summary>
        internal long LastAutoId = 1;

        /// <summary>
        /// Constructor de QuadTreeIndexer.
        /// </summary>
        /// <param name="maxItems">Minimum 100 (if minor it will set to 100) Devuelve el numero máximo de elementos de los nodos terminales</param>
        /// <param name="hashCapacity">Indica la capacidad de crecimiento (más o menos...) que debe esperar el índice</param>
        /// <param name="optimusRectSize">Debe ser el promedio de las dimensiones de los items que se van a indexar.
        /// Así se pueden optimizar las operacinoes de append, insert, etc que reposicionan de forma dinámica.
        /// Ancho y alto del rectángulo que ocupan los items (promediado).</param>
        [Obsolete("Use la sobrecarga sin el 'optimusRectSize' ni 'maxItems'. Ahora se estiman internamente con unos valores razonables")]
        public QuadTreeIndexerExFPE(XBox worldRect, int maxItems, int hashCapacity, double optimusRectSize)
        {
            Initialize(worldRect, hashCapacity);
        }
        /// <summary>
        /// Constructor de QuadTreeIndexer.
        /// </summary>
        /// <param name="hashCapacity">Indica la capacidad de crecimiento (más o menos...) que debe esperar el índice</param>
        public QuadTreeIndexerExFPE(XBox worldRect, int hashCapacity)
        {
            Initialize(worldRect, hashCapacity);
        }

        internal void Initialize(XBox worldRect, int hashCapacity)
        {
            // Capacities below 100 are raised to 100.
            if (hashCapacity < 100)
                hashCapacity = 100;
            // puesto que el número de nodos del árbol crece exponencialmente con la profundidad, puede ser 
            // (acabará indudablemente ocurriendo) que el sistema de un OutOfMemoryException si la recursividad en la
            // generación es muy elevada (si las particiones no se hacen correctamente porque no se han fijado los maximos correctamente.
            if (worldRect.X1 == double.MinValue || worldRect.Y1 == double.MinValue || worldRect.X1 == double.MaxValue || worldRect.Y1 == double.MinValue )
                throw new ArgumentException("WRONG INITIALIZATION OF THE QUADTREEINDEXER");

            // Initial target cell size is one 32nd of the larger world side, e.g. a 3200 by 1600
            // world gives 100.
            optimusRectSize  = Math.Max(worldRect.Width, worldRect.Height) / 32;
            this.hshIdGeom = new Hashtable(hashCapacity);
            Tree = new PointQuadNode<T>(worldRect);
        }

        public void Insert(T geom, object idGeom)
        {
            // A null id gets the next automatic long value, boxed, so callers must look it up with
            // a long key.
            if (idGeom == null)
                idGeom = this.LastAutoId++;

            PointEntry<T> pr = new PointEntry<T>(geom);

            //comprobar si el centro del item cae en fuera del color del mundo. Si es así hay que reescalar
            //El centro no tiene que caer dentro del mundo. Solo tienen que caer los límites de los items.
            if (!this.Tree.Bounds.Contains(pr.Point.CenterPoint))
            {
                // Grow the world to include the new centre and then inflate by twice the resulting
                // width, so repeated outliers do not force a rebuild on every insert.
                XBox newWorld = new XBox(this.Tree.Bounds);
                newWorld.Union(new XBox(pr.Point.CenterPoint));
                newWorld.Inflate(newWorld.Width * 2);
                // Resize reinserts every stored entry, so this is costly in proportion to Count.
                this.Resize(newWorld);
            }

            // The entry goes into the tree even when the id already exists.
            Tree.Insert(pr, this.optimusRectSize);

            // A duplicate id keeps the first entry in the table; the second one stays in the tree
            // but can no longer be reached through the id.
            if (hshIdGeom[idGeom] == null)
                hshIdGeom.Add(idGeom, pr);

        }



        /// <summary>
        /// Returns default(T) when the id is unknown.
        /// </summary>
        public T GetItems(object idGeom)
        {
            PointEntry<T> pRect = (PointEntry<T>)hshIdGeom[idGeom];
            if (pRect != null)
                return pRect.Point;
            else
                return default(T);
        }



        public void Disconect(object idGeom)
        {
            PointEntry<T> pRect = (PointEntry<T>)hshIdGeom[idGeom];
            if (pRect != null)
            {
                // Read the owner before removing the table entry, since the entry is the only link
                // to its node.
                PointQuadNode<T> t = pRect.OwnerNode;
                hshIdGeom.Remove(idGeom);
                t.Remove(pRect);
            }

        }


        public void Reindex(T geom, object idGeom)
        {
            // Unknown ids throw here, unlike GetItems and Disconect, which ignore them.
            PointEntry<T> pr = (PointEntry<T>)hshIdGeom[idGeom];
            if (pr == null)
            {
                throw new Exception("No existe ningún elemento con el identificador " + idGeom.ToString() + " que reindexar");
            }

            // caso 1: la geometria sigue cayendo en su rectangulo asignado
            PointQuadNode<T> t = pr.OwnerNode;
            // Case 1: the new centre still falls in the same node, so a new entry replaces the old
            // one in place without touching the world bounds.
            if (t.Bounds.Contains(geom.CenterPoint))
            {
                t.Remove(pr);
                PointEntry<T> pr2 = new PointEntry<T>(geom);
                pr2.OwnerNode = t;
                hshIdGeom[idGeom] = pr2;
                t.Insert(pr2, optimusRectSize);
                return;
            }
            else
            {
                //caso 2: desplaza su centro de alineación. Habría que borrarlo del arbol y volver a guardarlo
                // aprovechamos lo que hace el metodo Insert (redimensionado del mundo) y somos más eficientes
                t.Remove(pr);
                // The id must leave the table first, otherwise Insert would see it as a duplicate
                // and not record the new entry.
                hshIdGeom.Remove(idGeom);
                Insert(geom, idGeom);
                return;
            }
        }



        public void Resize(XBox newWorld)
        {
            //Vamos a guardar la lista y rindexar todo el mundo
            Hashtable old = new Hashtable(hshIdGeom.Count);
            foreach (object idGeom in hshIdGeom.Keys)
            {
                PointEntry<T> pr = (PointEntry<T>)hshIdGeom[idGeom];
                old.Add(idGeom, pr);
            }

            hshIdGeom = new Hashtable(old.Count);
            Tree.Clear();
            Tree = null;

            // After a resize the target cell size is one 64th of the larger side, half the ratio
            // used in Initialize.
            optimusRectSize = Math.Max(newWorld.Width, newWorld.Height) / 64;
            Tree = new PointQuadNode<T>(newWorld);
            foreach (object idGeom in old.Keys)
            {
                PointEntry<T> pr = (PointEntry<T>)old[idGeom];
                // Reinsert through Insert so the ids are kept; every new centre lies inside
                // newWorld, so this should not resize again.
                this.Insert(pr.Point, idGeom);
            }
        }

        public List<T> Overlapping(IIndexable ig)
        {
            XBox Rect = new XBox(ig.X1, ig.Y1, ig.X2, ig.Y2);
            return Overlapping(Rect);
        }
        public List<T> Overlapping(XBox Rect)
        {
            return Tree.QueryBox(Rect);
        }

        public List<T> GetAllItems()
        {
            return Tree.CollectAll();
        }
        /// <summary>
        /// Counts ids in the table, which can differ from the tree contents when ids were
        /// duplicated.
        /// </summary>
        public int Count { get { return hshIdGeom.Count; } }
        public XBox WorldRect { get { return Tree.Bounds; } }
        
        protected double OptimusRectSize 
        { 
            get
            {
                return this.optimusRectSize;
            }
        }
    }
}
