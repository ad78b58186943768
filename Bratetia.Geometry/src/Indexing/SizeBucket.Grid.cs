using System.Collections.Generic;
using Bratetia.Geometry;

namespace Indexing
{
    /// <summary>
    /// A bucket cuts the wide area with a grid of square cells of side BucketSize and indexes the
    /// pieces. A piece that fills its whole cell is tagged (Tag = true), so that its box stands
    /// for it.
    /// </summary>
    internal partial class SizeBucket
    {
        private void Create(GAreaCollection sourceWideArea)
        {
            _BordeExterior = new GAreaCollection();
            XBox box = sourceWideArea.Box;
            XBox world = new XBox(box);
            world.Inflate(System.Math.Max(box.Width, box.Height) * 0.5 + 1);
            Tree = new QuadTreeIndexerEx(world, sourceWideArea.Count + 3);

            int nx = System.Math.Max(1, (int)System.Math.Ceiling(box.Width / _BoxSide));
            int ny = System.Math.Max(1, (int)System.Math.Ceiling(box.Height / _BoxSide));
            if (nx == 1 && ny == 1)
            {
                foreach (GArea ga in sourceWideArea)
                    AddPiece(ga);
                return;
            }
            for (int i = 0; i < nx; i++)
                for (int j = 0; j < ny; j++)
                {
                    XBox cell = new XBox(box.X1 + i * _BoxSide, box.Y1 + j * _BoxSide,
                        box.X1 + (i + 1) * _BoxSide, box.Y1 + (j + 1) * _BoxSide);
                    GArea cellArea = new GArea(cell);
                    double cellSurface = cellArea.SurfaceGeometryNoUtmTransform;
                    foreach (GArea ga in sourceWideArea)
                    {
                        if (!ga.Box.Overlaps(cell))
                            continue;
                        foreach (GArea piece in PolyBoolOp.Intersection(ga, cellArea, false))
                        {
                            piece.Tag = System.Math.Abs(piece.SurfaceGeometryNoUtmTransform - cellSurface) <= cellSurface * 1e-9;
                            AddPiece(piece);
                        }
                    }
                }
        }

        /// <summary>
        /// The areas of another index that meet the box, cut by this bucket's grid.
        /// </summary>
        private void Create(QuadTreeIndexerEx sourceWideArea, XBox box)
        {
            GAreaCollection areas = new GAreaCollection();
            foreach (IIndexable item in sourceWideArea.Overlapping(box))
                if (item is GArea)
                    areas.Add((GArea)item);
            Create(areas);
        }

        private void AddPiece(GArea piece)
        {
            _BordeExterior.Add(piece);
            Tree.Insert(piece, null);
        }

        /// <summary>
        /// The pieces whose box overlaps the box of the area.
        /// </summary>
        internal List<IIndexable> FindGeometriesThatOverlap(GArea area)
        {
            return Tree.Overlapping(area.Box);
        }

        /// <summary>
        /// The pieces whose box holds the point.
        /// </summary>
        internal List<IIndexable> FindGeometriesThatOverlap(XPoint point)
        {
            return Tree.Overlapping(new XBox(point));
        }
    }

    internal partial class SizedIndex
    {
        /// <summary>
        /// One bucket for each cell side, from NetBoxSide doubling up to the first side that
        /// takes the whole wide area in one cell (that bucket keeps the areas uncut).
        /// </summary>
        private void RecalculateIndexer()
        {
            _TableIndexer = new SortedList<double, SizeBucket>();
            if (_WideArea == null || _WideArea.Count == 0)
                return;
            XBox box = _WideArea.Box;
            double extent = System.Math.Max(box.Width, box.Height);
            double side = System.Math.Max(1, _MinBoxSide);
            while (true)
            {
                _TableIndexer.Add(side, new SizeBucket(_WideArea, side));
                if (side >= extent)
                    break;
                side *= 2;
            }
            _boxSide = side;
        }

        /// <summary>
        /// Whether the bucket is the widest one, the last that can answer for any area.
        /// </summary>
        internal bool IsPasadaDePoligonosAnchos(double bucketSize)
        {
            return _TableIndexer.Count > 0 && bucketSize == _TableIndexer.Keys[_TableIndexer.Count - 1];
        }
    }
}
