/*
 * Carries a rectangular extent as two corner coordinates plus a spatial reference identifier
 * across the service boundary. Values are fixed by the constructor, and callers see them only as
 * read-only properties.
 */
using System.Runtime.Serialization;

namespace DinanetData.WcfService.DataContract
{
    /// <summary>
    /// The private setters still let the data contract serializer fill the members when a client
    /// deserializes the object.
    /// </summary>
    [DataContract]
    public class Extension
    {
        public Extension(double x1, double y1, double x2, double y2, int SRID)
        {
            X1 = x1;
            Y1 = y1;
            X2 = x2;
            Y2 = y2;
            this.SRID = SRID;
        }

        [DataMember]
        public double X1 { get; private set; }

        [DataMember]
        public double Y1 { get; private set; }

        [DataMember]
        public double X2 { get; private set; }

        [DataMember]
        public double Y2 { get; private set; }

        [DataMember]
        public int SRID { get; private set; }
    }
}
