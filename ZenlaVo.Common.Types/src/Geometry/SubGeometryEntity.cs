/*
 * Refers to one shape inside a parent geometry entity, identified by the parent's ID and the shape
 * index NumShape.
 */
namespace ZenlaVo.Common.Types.Geometry
{
    public class SubGeometryEntity
    {
        #region Properties
        public IGeometryEntity Parent { get; set; }
        public IGeometryShape Shape { get; set; }
        public int NumShape { get; set; }
        #endregion
        #region Methods
        public override bool Equals(object obj)
        {
            return (obj is SubGeometryEntity) && Compare((SubGeometryEntity)obj);
        }

        /// <summary>
        /// Shape is not compared; a null Parent on either side throws.
        /// </summary>
        private bool Compare(SubGeometryEntity o)
        {
            return Parent.ID == o.Parent.ID && NumShape == o.NumShape;
        }
        #endregion
    }
}
