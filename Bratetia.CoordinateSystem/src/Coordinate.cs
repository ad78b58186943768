/*
 * Base for coordinate kinds: stores the datum given at construction, which the property can later
 * replace.
 */
namespace Bratetia.CoordinateSystem
{
    public abstract class Coordinate
    {
        private Datum datum;

        public Coordinate(Datum datum)
        {
            this.datum = datum;
        }

        public Datum Datum
        {
            get { return datum; }
            set { datum = value; }
        }

    } // Class Coordinate

} // Namespace
