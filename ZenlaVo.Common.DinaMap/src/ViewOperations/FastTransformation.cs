/*
 * Wraps a projector from fromSRID to toSRID and speeds up point transforms over toBox with a
 * sampled grid. The constructor splits toBox into one or two cells per side and samples a 3 by 3
 * lattice of points in each cell. It projects each sample back to the source system and builds a
 * 2D interpolator from those pairs. Only the single-point Trf uses the interpolator; the inverse
 * and box transforms go through the exact projector.
 */
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Math;

namespace ZenlaVo.Common.DinaMap.ViewOperations
{
    public class FastTransformation : IGeoTrf
    {
        private readonly IGeoTrf geoTrf;
        private readonly Interpolator2D interpolator;

        public FastTransformation(IGeoTrfFactory factory, int fromSRID, int toSRID,DoubleBox toBox)
        {
            // Samples per cell edge; since the step below divides by 2, each cell is sampled at
            // both edges and at its midpoint.
            const int transformationSquareSize = 3;

           geoTrf = factory.CreateProjector(fromSRID, toSRID, Mallas.MAGNA);

            DoubleBox wgsBox;    
            if (toSRID != SridInfo.WGS84)
            {
                // toBox is measured in WGS84 so that the 22.5 threshold below is applied in
                // degrees.
                wgsBox = factory.CreateProjector(toSRID, SridInfo.WGS84, Mallas.MAGNA).Trf(toBox);
            }
            else
            {
                wgsBox = new DoubleBox(toBox);
            }

            int sizeWidth = GetTransformationLvl(wgsBox.Width);
            int sizeHeight = GetTransformationLvl(wgsBox.Height);

            // Both axes take the larger level, so the grid is square: either 1 by 1 or 2 by 2
            // cells.
            if (sizeWidth >= sizeHeight)           
                sizeHeight = sizeWidth;            
            else            
                sizeWidth = sizeHeight;
          
            // Example: a WGS84 extent 30 wide and 10 high gives levels 2 and 1, both become 2, and
            // the arrays are 6 by 6.
            DoublePoint[,] to = new DoublePoint[sizeWidth * transformationSquareSize, sizeHeight * transformationSquareSize];
            DoublePoint[,] from = new DoublePoint[sizeWidth * transformationSquareSize, sizeHeight * transformationSquareSize];

            // Cell size in toBox coordinates; for a box 30 wide at level 2, stepX is 15.
            double stepX = (toBox.XMax - toBox.XMin) / sizeWidth;
            double stepY = (toBox.YMax - toBox.YMin) / sizeHeight;

            for (int ix = 0; ix < sizeWidth; ix++)
            {
                double minX = toBox.XMin + stepX * ix;
                double maxX = toBox.XMin + stepX * (ix+1);

                for (int iy = 0; iy < sizeHeight; iy++)
                {
                    // Rows run from YMax downwards, so the cell's minY is its upper edge; the box
                    // puts its corners in order.
                    double minY = toBox.YMax - stepY * iy;
                    double maxY = toBox.YMax - stepY * (iy+1);

                    DoubleBox wgsDenseBox = new DoubleBox(minX, minY, maxX, maxY);

                    double stepWidth = wgsDenseBox.Width / (transformationSquareSize - 1);
                    double stepHeight = wgsDenseBox.Height / (transformationSquareSize - 1);

                    double minDenseX = wgsDenseBox.XMin;
                    for (int i = 0; i < transformationSquareSize; i++)
                    {
                        // The Y walk restarts at the cell's lower edge for every column of
                        // samples.
                        double minDenseY = wgsDenseBox.YMin;
                        
                        for (int j = 0; j < transformationSquareSize; j++)
                        {
                            var p = new DoublePoint(minDenseX, minDenseY);
                            // The indices i + 3*ix give each cell its own block, so neighbouring
                            // cells each store their shared edge points.
                            from[i + transformationSquareSize * ix, j + transformationSquareSize * iy] = p;
                            // from holds the sample in target space, and to holds its inverse
                            // projection into the source system.
                            to[i + transformationSquareSize * ix, j + transformationSquareSize * iy] = geoTrf.TrfInv(p);
                            minDenseY += stepHeight;
                        }
                        minDenseX += stepWidth;
                    }
                }   
            }

            // The pairs are passed as (to, from), with the source-system points first.
            interpolator = Interpolator2D.Create(to, from);
        }
          
        /// <summary>
        /// Returns level 2 for extents of at least 22.5 degrees, otherwise 1.
        /// </summary>
        private static int GetTransformationLvl(double degree)
        {
            if (degree >= 22.5)
                return 2;

            return 1;         
        }

        public DoublePoint Trf(DoublePoint p)
        {
            // Falls back to the exact projector when no interpolator was created.
            if (interpolator != null)
            {
                return interpolator.Trf(p);
            }

            return geoTrf.Trf(p);
        }

        public DoublePoint TrfInv(DoublePoint point)
        {
            return geoTrf.TrfInv(point);
        }

        public DoubleBox Trf(DoubleBox box)
        {
            return geoTrf.Trf(box);
        }

        public DoubleBox TrfInv(DoubleBox box)
        {
            return geoTrf.TrfInv(box);
        }

        public int FromSRID
        {
            get { return geoTrf.FromSRID; }
        }

        public int ToSRID
        {
            get { return geoTrf.ToSRID; }
        }

        public Mallas Malla
        {
            get { return geoTrf.Malla; }
        }

        public void CreateProjector(int fromSRID, int toSRID, Mallas malla = Mallas.Malla2009)
        {
            
        }

        public void CreateProjector(string fromWkt, string toWkt, Mallas malla = Mallas.Malla2009)
        {
            
        }

        public void CreateProjector(string fromWkt, int toSRID, Mallas malla = Mallas.Malla2009)
        {
            
        }

        public void CreateProjector(int fromSRID, string toWkt, Mallas malla = Mallas.Malla2009)
        {
            
        }
    }
}
