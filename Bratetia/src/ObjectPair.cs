/*
 * Holds two object slots in a fixed two-element array, where First maps to index 0 and Second to
 * index 1.
 */
namespace Bratetia
{
	public class ObjectPair
	{
		private readonly object[] objs = new object[2];
		
		public ObjectPair()
		{
		}

		public ObjectPair(object o1, object o2)
		{
			objs[0] = o1;
			objs[1] = o2;
		}
		
		public virtual object First
		{
			get { return objs[0]; }
			set { objs[0] = value; }
		}

		public virtual object Second
		{
			get { return objs[1]; }
			set { objs[1] = value; }
		}
	}
}
