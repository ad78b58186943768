/*
 * Sorts the items of one ListView by a single column and flips the direction on header clicks.
 * HandleColumnClick, attached to the view's ColumnClick event, sets the shared sort column and the
 * view's Sorting. Compare then reads both to order two items, comparing left-aligned columns as
 * text and all other columns as integers.
 */
using System;
using System.Collections;
using System.Windows.Forms;


namespace Bratetia.SimpleControls
{
	/// <summary>
	/// Summary description for ListViewComparer.
	/// </summary>
	public class ListViewComparer:IComparer
	{
		private ListView _listView;
		/// <summary>
		/// Starts at subitem 1, the second column.
		/// </summary>
		private int _sortColumn=1;

		public ListViewComparer(ListView lv)
		{
			_listView=lv;
		}
	
		public ListView ListView
		{
			get
			{
				return _listView;
			}
		}
		public int SortColumn
		{
			get
			{
				return _sortColumn;
			}
			set
			{
				_sortColumn=value;
			}
		}
		public int Compare(Object a,Object b)
		{
			ListViewItem ia=(ListViewItem)a;
			ListViewItem ib=(ListViewItem)b;
			// Swapping the operands inverts every result below, so the same comparisons produce
			// descending order.
			if(ListView.Sorting==SortOrder.Descending)
			{
				ListViewItem i=ia;
				ia=ib;
				ib=i;
			}

			//collection object method to compare values of items
			ListViewItem.ListViewSubItem sa=ia.SubItems[_sortColumn];
			ListViewItem.ListViewSubItem sb=ib.SubItems[_sortColumn];
			if(_listView.Columns[_sortColumn].TextAlign==HorizontalAlignment.Left)
			{
				return CaseInsensitiveComparer.Default.Compare(sa.Text,sb.Text);
			}
			// Columns that are not left-aligned must hold integer text, otherwise Convert.ToInt32
			// throws.
			Int32 va,vb;
			va=Convert.ToInt32(sa.Text);
			vb=Convert.ToInt32(sb.Text);
			if(va<vb)
			{
				return -1;
			}
			else if(va==vb)
			{
				return 0;
			}
			else
			{
				return 1;
			}
		}
		// Recibe el evento ColumnClick
		public void HandleColumnClick(object sender,ColumnClickEventArgs e)
		{
			// Clicking the current column flips Ascending to Descending and anything else to
			// Ascending. A new column always starts Ascending.
			SortOrder oldOrder=_listView.Sorting;
			// Resetting to None first means the assignment below is always a change, even when the
			// old order was already Ascending.
			_listView.Sorting=SortOrder.None;
			if(e.Column==_sortColumn)
			{
				//redo sort in opposite order;
				if(oldOrder==SortOrder.Ascending)
				{
					_listView.Sorting=SortOrder.Descending;
					return;
				}
				else
				{
					_listView.Sorting=SortOrder.Ascending;
					return;
				}
			}

			//sorting column changed, initialize and sort
			_sortColumn=e.Column;
			_listView.Sorting=SortOrder.Ascending;
			return;	
		}
        
	}
}
