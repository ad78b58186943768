/*
 * A single-choice variant of the multi-selection editor, plus a holder that pairs a list of
 * candidate items with the items chosen from it. The holder can be built from a list and a
 * sequence, from one item, or from another holder, and it prints the selection as comma-separated
 * text.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Linq;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.WinControls;

namespace ZenlaVo.Common.DinaMap.WinForms.DrawingProperties
{
	public class SingleSelectionEditor<T>: MultiSelectionEditor<T>
	{
		#region Constructors
		/// <summary>
		/// Sets a minimum of one selected item and turns off multi-select on the inherited editor.
		/// </summary>
		public	SingleSelectionEditor()
		{
			MinSelection							= 1;
			MultiSelect								= false;
		}
		#endregion
	}

	public class ListSelection<T>
	{
		#region Public Properties
		public	List<T>		List					{ get; private set; }
		public	List<T>		Selection				{ get; private set; }
		#endregion

		#region Constructors
		public	ListSelection(List<T> list, IEnumerable<T> selection)
		{
			// A null list becomes an empty one. The selection is always a new list, so adding to
			// it never changes the caller's sequence.
			List									= list == null ? new List<T>() : list;
			Selection								= new List<T>(List.Count);

			if (selection != null)
				Selection.AddRange(selection);
		}

		/// <summary>
		/// Shares the source's List instance but copies its selection into a new list.
		/// </summary>
		public	ListSelection(ListSelection<T> listSelection)
			: this(listSelection.List, listSelection.Selection)
		{
		}

		public	ListSelection(List<T> list, T selectedItem)
			: this(list, GetSelection(selectedItem))
		{
		}

		/// <summary>
		/// A null item gives an empty selection instead of one that holds null.
		/// </summary>
		private	static	List<T> GetSelection(T selectedItem)
		{
			var selection							= new List<T>();
			if (selectedItem != null)
				selection.Add(selectedItem);

			return selection;
		}
		#endregion

		#region Public Methods
		public override string ToString()
		{
			return string.Join(", ", Selection.ConvertAll(t => t.ToString()).ToArray());
		}
		#endregion
	}
}
