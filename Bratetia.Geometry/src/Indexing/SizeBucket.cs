/*
 * Holds one bucket of a size-keyed index: a quadtree, an area collection exposed through Areas,
 * and the box side the bucket was built for. Each constructor sets the side before calling Create,
 * and the side defaults to 50000 when none is given.
 */
using Bratetia.Geometry;

namespace Indexing
{
    internal partial class SizeBucket
    {
        internal QuadTreeIndexerEx Tree;
        private GAreaCollection _BordeExterior;
        private double _BoxSide = 50000;

        /// <summary>
        /// Starts true; WideAreaOperations sets it to false before each query on the bucket.
        /// </summary>
        public bool Processed = true;

        internal SizeBucket(GAreaCollection sourceWideArea)
        {
            Create(sourceWideArea);
        }

        internal SizeBucket(GAreaCollection sourceWideArea, double BoxSide)
        {
            _BoxSide = BoxSide;
            Create(sourceWideArea);
        }

        /// <summary>
        /// Here the double sets the side, and the XBox is passed to Create together with the tree.
        /// </summary>
        internal SizeBucket(QuadTreeIndexerEx sourceWideArea, XBox BoxSide, double number)
        {
            _BoxSide = number;
            Create(sourceWideArea, BoxSide);
        }

        public double BucketSize
        {
            set
            {
                _BoxSide = value;
            }
            get
            {
                return _BoxSide;
            }
        }

        public GAreaCollection Areas
        {
            get
            {
                return _BordeExterior;
            }
        }
    }
}
