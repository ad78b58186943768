/*
 * XPoint with an extra object slot, Tag, which stays null until a caller assigns it.
 */
namespace Bratetia.Geometry {
	public class TaggedXPoint : XPoint {
		#region members
		object m_tag;
		#endregion
		public TaggedXPoint(double x, double y):base(x,y){
		}
		#region Properties
		public object Tag {
			get { return m_tag; }
			set { m_tag = value; }
		}
		#endregion
	}
}
