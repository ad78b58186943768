/*
 * Describes one tile matrix set: its identifier, bounding box, supported CRS text and its levels
 * as TileMatrix entries. It can also order those levels by pixel size. Both ordering methods key a
 * SortedList on TileMatrix.PixSize, so they parse every level's scale denominator and share the
 * same failure cases.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Bratetia.Image.WMTS
{
    public class TileMatrixSet
    {
        private string identifierField;
        private BoundingBox boundingBoxField;
        private string supportedCRSField;
        private System.Collections.Generic.List<TileMatrix> tileMatrixListField;
        public TileMatrixSet() { }
        [System.Xml.Serialization.XmlElement("Identifier")]
        public string Identifier
        {
            get
            {
                return this.identifierField;
            }
            set
            {
                this.identifierField = value;
            }
        }
        [System.Xml.Serialization.XmlElement("BoundingBox")]
        public BoundingBox BoundingBox
        {
            get
            {
                return this.boundingBoxField;
            }
            set
            {
                this.boundingBoxField = value;
            }
        }
        [System.Xml.Serialization.XmlElement("SupportedCRS")]
        public string SupportedCRS
        {
            get
            {
                return this.supportedCRSField;
            }
            set
            {
                this.supportedCRSField = value;
            }
        }
        [System.Xml.Serialization.XmlElement("TileMatrix")]
        public System.Collections.Generic.List<TileMatrix> TileMatrixList
        {
            get
            {
                return this.tileMatrixListField;
            }
            set
            {
                this.tileMatrixListField = value;
            }
        }
        /// <summary>
        /// Sorts ascending by PixSize, finest level first, so sizes 1.12, 0.28 and 0.56 come out as
        /// 0.28, 0.56, 1.12. Two levels with the same pixel size make Add throw ArgumentException,
        /// and a null TileMatrixList throws NullReferenceException.
        /// </summary>
        public SortedList<double, TileMatrix> GetSortedListTileMatrix()
        {
            SortedList<double, TileMatrix> result = new SortedList<double, TileMatrix>();
            foreach (var matrix in TileMatrixList)
            {
                result.Add(matrix.PixSize, matrix);
            }
            return result;
        }

        /// <summary>
        /// Builds the same ordering for the given set, then returns it reversed in a new list,
        /// coarsest level first: 1.12, 0.56, 0.28.
        /// </summary>
        public static List<TileMatrix> GetReversedSortedListTileMatrix(TileMatrixSet tileMatrixSet)
        {
            SortedList<double, TileMatrix> result = new SortedList<double, TileMatrix>();
            foreach (var matrix in tileMatrixSet.TileMatrixList)
            {
                result.Add(matrix.PixSize, matrix);
            }
            return new List<TileMatrix>(result.Values.Reverse());
        }
    }
}
