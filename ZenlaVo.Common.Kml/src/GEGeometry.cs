/*
 * Base geometry whose default ToKml yields an empty string; subclasses override it.
 */
namespace ZenlaVo.Common.Kml
{
    public class GEGeometry : IKmlSerializable
    {
        #region IKmlSerializable Members

        public virtual string ToKml()
        {
            return "";
        }

        #endregion
    }
}
