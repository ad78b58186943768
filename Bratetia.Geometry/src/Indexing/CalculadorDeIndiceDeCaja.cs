using System.Collections.Generic;

using Bratetia.Geometry;

namespace Indexing
{
    internal enum Mode
    {
        Primary,
        Secondary,
        // Byte orders of EndianReader: big-endian, little-endian.
        MSB = Primary,
        LSB = Secondary
    }

    internal enum Scope
    {
        Unspecified,
        Local,
        Global
    }

    /// <summary>
    /// Class to make operations between big geometries.
    /// Generates big areas to accelerate any other operations
    /// with other smalls geometry
    /// </summary>
    internal partial class SizedIndex
    {
        private GAreaCollection _WideArea;
        private double _boxSide;
        /// <summary>
        /// key is the BoxSide Indexer
        /// </summary>
        private SortedList<double, SizeBucket> _TableIndexer = new SortedList<double, SizeBucket>();
        public bool RoundCoordinates = true;
        private int _MinBoxSide = 50000;

        internal SizedIndex(GAreaCollection sourceWideArea, int BoxSideMin)
        {
            _MinBoxSide = BoxSideMin;
            // Assigning through the property rebuilds the index, so _MinBoxSide must be set first.
            WideArea = sourceWideArea;
        }

        internal SortedList<double, SizeBucket> Buckets
        {
            get
            {
                return _TableIndexer;
            }
        }

        public GAreaCollection WideArea
        {
            get
            {
                return _WideArea;
            }
            set
            {
                _WideArea = value;
                RecalculateIndexer();
            }
        }

        /// <summary>
        /// Setting this does not rebuild the index; only assigning WideArea afterwards does.
        /// </summary>
        public int NetBoxSide
        {
            get
            {
                return _MinBoxSide;
            }
            set
            {
                _MinBoxSide = value;
            }
        }
    }
}
