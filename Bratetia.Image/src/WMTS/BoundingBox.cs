/*
 * Holds a bounding box read from XML, with the crs attribute and the LowerCorner and UpperCorner
 * element texts kept as raw strings. GetMatrix turns those two strings into four doubles when it
 * is called.
 */
namespace Bratetia.Image.WMTS
{
    public class BoundingBox
    {
        private string crsField;
        private string lowerCornerField;
        private string upperCornerField;
        public BoundingBox() { }
        [System.Xml.Serialization.XmlAttribute(AttributeName = "crs")]
        public string Crs
        {
            get
            {
                return this.crsField;
            }
            set
            {
                this.crsField = value;
            }
        }
        [System.Xml.Serialization.XmlElement("LowerCorner")]
        public string LowerCorner
        {
            get
            {
                return this.lowerCornerField;
            }
            set
            {
                this.lowerCornerField = value;
            }
        }
        [System.Xml.Serialization.XmlElement("UpperCorner")]
        public string UpperCorner
        {
            get
            {
                return this.upperCornerField;
            }
            set
            {
                this.upperCornerField = value;
            }
        }

        /// <summary>
        /// Splits each corner on the characters of Metadata.StringTable.bp(1711) and parses only
        /// the first two parts with the invariant culture, so the decimal separator is always a
        /// dot. Corners that split into x1, y1 and x2, y2 give {x1, y1, x2, y2}. Extra parts are
        /// ignored. A null corner, fewer than two parts or a non-numeric part makes the call throw.
        /// </summary>
        public double[] GetMatrix()
        {
            string[] lowerCorner = this.LowerCorner.Split(Metadata.StringTable.bp(1711).ToCharArray());
            string[] upperCorner = this.UpperCorner.Split(Metadata.StringTable.bp(1711).ToCharArray());
            double[] result = new double[4];

            result[0] = System.Convert.ToDouble(lowerCorner[0], System.Globalization.CultureInfo.InvariantCulture);
            result[1] = System.Convert.ToDouble(lowerCorner[1], System.Globalization.CultureInfo.InvariantCulture);
            result[2] = System.Convert.ToDouble(upperCorner[0], System.Globalization.CultureInfo.InvariantCulture);
            result[3] = System.Convert.ToDouble(upperCorner[1], System.Globalization.CultureInfo.InvariantCulture);
            return result;
        }
    }
}
