/*
 * Stands in for a geometry inside a spatial index by holding only its identifier and bounding box,
 * and exposes the box edges through IIndexable. The GetIGeometry delegate is the signature a
 * caller uses to fetch the full geometry from the id when it is needed.
 */
namespace Bratetia.Geometry
{
    public class LazyLoadIGeometry<T,ID>:IIndexable
    {
        public LazyLoadIGeometry(ID idGeom, XBox box)
        {
            // The id is stored as object, so an ID of value type is boxed.
            this.idGeom = idGeom;
            _box = box;
        }

        #region fields
        XBox _box;
        object _id = null;
        #endregion

        #region delegates
        public delegate T GetIGeometry(ID idGeom, object aditionalArgument);
        #endregion
        
        #region properties
        public object idGeom { get { return _id; } internal set { _id = value; } }
        #endregion
        #region IIndexable Members
        public double X1
        {
            get { return _box.X1; }
        }

        public double X2
        {
            get { return _box.X2; }
        }

        public double Y1
        {
            get { return _box.Y1; }
        }

        public double Y2
        {
            get { return _box.Y2; }
        }

        #endregion
    }
}
