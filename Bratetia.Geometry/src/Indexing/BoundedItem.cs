using System.Windows.Forms;
using Bratetia.Geometry;

namespace Indexing
{
	/// <summary>
	/// Elemento identificado junto con la caja que lo circunscribe y el nodo al que está enlazado
	/// </summary>
	internal class BoundedItem<T1>{
		#region fields
		T1 _idGeom;
		QuadTreeNode<T1> _Link;
		/// <summary>XBox del área a la que se circunscribe
		/// </summary>
		XBox _XBox;
		#endregion
		#region constructors
		public  BoundedItem(T1 idGeom, XBox box){
			// The box is copied, so later changes to the caller's box do not move the entry.
			_XBox = new XBox(box);
			_idGeom = idGeom;
		}
		#endregion
		#region properties
		/// <summary>Identificador de la geometría en concreto del elemento
		/// </summary>
		public T1 Value{get{return _idGeom;} set{_idGeom = value;}}

		///<summary>Caja XBox del área a la que se circunscribe. xmim ymin xmax ymax
		///</summary>
		public XBox Box{
			get{return _XBox;}
		}

		/// <summary>
		/// Set by the tree when the item is placed, so it can be found and removed from its node.
		/// </summary>
		public QuadTreeNode<T1> Link{
			get{return _Link;} set{_Link = value;}
		}
		#endregion
	}
}
