/*
 * A two-list picker: the left list holds candidates and the right list the current selection.
 * Buttons or double-clicks move items between the lists and reorder the right one. Callers set
 * CandidatesCollection and then Collection; that setter loads a cloned copy of the incoming items,
 * converting int items to enum values when the candidates are an enum, and hides already-chosen
 * candidates unless CanDuplicateItem is set. OK replaces Collection with a new instance built from
 * the right list, and Cancel leaves it as it was.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Windows.Forms;

namespace ZenlaVo.Common.ComponentModel
{
	public partial class CustomListEditorForm : Form
	{
		/// <summary>
		/// Element types read from each collection's indexer; GetSelectedItems and CopyItems
		/// compare them to decide whether items must be converted.
		/// </summary>
		private Type selectedItemType = typeof (object);
		private Type candidatesItemType = typeof(object);
		private bool swapping;
		private bool removing;
		private IList collection;
		private IList candidatesCollection;


		public CustomListEditorForm()
		{
			InitializeComponent();
            this.listBoxSelected.Items.Clear();
            this.listBoxElements.Items.Clear();
			// The candidate list is kept sorted by each item's display text, whatever the order of
			// the candidate collection.
			this.listBoxElements.Sorted = true;
			// Button enabled states are refreshed on every idle cycle rather than after each list
			// change; see OnIdle.
			Application.Idle += OnIdle;
		}
        /// <summary>
        /// Removes from the candidate list the first item Equal to each selected item, so nothing
        /// can be picked twice. The break right after Remove leaves the inner loop before its
        /// enumerator is used again on the changed list.
        /// </summary>
        private void FilterListBox()
        {
            if (CanDuplicateItem ||
                this.listBoxSelected.Items.Count == 0 ||
                this.listBoxElements.Items.Count == 0
                ) { return; }

            foreach (Object selectedItems in this.listBoxSelected.Items)
            {
                foreach (Object elements in this.listBoxElements.Items)
                {
                    if (elements.Equals(selectedItems))
                    {
                        this.listBoxElements.Items.Remove(elements);
                        break;
                    }
                }
            }
        }

        public IList Collection
        {
            get { return collection; }
            set
            {
                collection = value;
                // The item type is read from the caller's list before cloning, because the clone
                // is an ArrayList whose indexer type is object.
                selectedItemType = GetItemType(value);
                IList selectedItemCollection = CloneCollection(collection);
                selectedItemCollection = GetSelectedItems(selectedItemCollection, candidatesCollection);
                LoadItems(listBoxSelected, selectedItemCollection);
                LoadItems(listBoxElements, candidatesCollection);
                FilterListBox();
            }
        }

		/// <summary>
		/// Returns the list unchanged when either type is unknown, when the types are equal, or
		/// when the candidate type derives from the selected type. It converts only int items
		/// against enum candidates, through Enum.Parse of each value's text: 2 becomes the member
		/// with value 2. Any other mismatch returns an empty list, so the right list opens empty.
		/// </summary>
		private IList GetSelectedItems(IList selectedItems, IList candidateItems)
		{
			if (selectedItemType == null || candidatesItemType == null) { return selectedItems; };
			if ( selectedItemType.Equals(candidatesItemType) || 
				candidatesItemType.IsSubclassOf(selectedItemType)) { return selectedItems; }
			
			ArrayList trueSelectedItems = new ArrayList();
			if (selectedItemType.Equals(typeof(int)) && candidatesItemType.IsEnum)
			{
				foreach ( object candidate in selectedItems) {
					object trueSelectedItem = Enum.Parse(candidatesItemType, candidate.ToString());
					trueSelectedItems.Add(trueSelectedItem);
				}
			}

			return trueSelectedItems;
		}
		public IList CandidatesCollection
		{
			get { return candidatesCollection; }
            set 
            { 
                candidatesCollection = value;
                candidatesItemType = GetItemType(value);
            }
		}
        public Boolean CanDuplicateItem { get; set; }
		/// <summary>
		/// The type comes from the public "Item" indexer: List&lt;int&gt; gives int and ArrayList
		/// gives object. A null list gives null.
		/// </summary>
		protected virtual Type GetItemType(IList coll)
		{
            if (coll == null) { return null; }
            return coll.GetType().GetProperty("Item").PropertyType;
		}
		/// <summary>
		/// Besides filling the list and selecting its first item, this sets the form caption from a
		/// "Caption" property when the collection has one. Because the Collection setter loads
		/// candidates last, a non-null candidate list decides the caption.
		/// </summary>
		private void LoadItems(ListBox listBox, IList itemCollection)
		{
			AddItemsToListBox(listBox, itemCollection);
			if (itemCollection != null)
			{
				PropertyInfo propCaption = itemCollection.GetType().GetProperty("Caption");
				Text = propCaption != null ? propCaption.GetValue(itemCollection, null).ToString() : "Editor de Colecciones";
				if(listBox.Items.Count > 0)
					listBox.SelectedIndex = 0;
			}
		}

		/// <summary>
		/// Swaps item i with item i-1, and each item keeps its own selected state. An i of 0 or
		/// past the end does nothing, which pins the top item. Example: A,B,C with B selected and
		/// i=1 gives B,A,C with B still selected.
		/// </summary>
		private static void SwapItems(int i, ListBox listBox)
		{
			if (i > 0 && i < listBox.Items.Count)
			{
				object tempItem = listBox.Items[i];
				bool tempItemSelected = listBox.GetSelected(i);
				bool itemSelected = listBox.GetSelected(i - 1);
				listBox.Items[i] = listBox.Items[i - 1];
				listBox.SetSelected(i, itemSelected);
				listBox.Items[i - 1] = tempItem;
				listBox.SetSelected(i - 1, tempItemSelected);
			}
		}
        private static void AddItemsToListBox(ListBox listBox, IList itemCollection)
        {
            listBox.BeginUpdate();
            listBox.Items.Clear();
            if (itemCollection != null)
            {
                foreach (object item in itemCollection)
                {
                    listBox.Items.Add(item);
                }
            }
            listBox.EndUpdate();
        }
        /// <summary>
        /// Always returns an ArrayList, whatever the input's type; a null list throws, and
        /// EditValue only passes non-null values.
        /// </summary>
        private static IList CloneCollection(IList itemCollection)
		{
			ArrayList clonedCollection = new ArrayList();
			foreach (object item in itemCollection) {
                clonedCollection.Add(Types.Helpers.Clone(item));
			}
			return clonedCollection;
		}
		/// <summary>
		/// Items of selectedItemType or a subtype are kept as they are; any other item goes through
		/// Convert.ChangeType, so an enum member picked for an int collection is stored as its
		/// numeric value.
		/// </summary>
		private void CopyItems(IList source, IList dest)
		{
			dest.Clear();
            foreach (object item in source)
            {
                if (item.GetType().Equals(selectedItemType) ||
                    selectedItemType.IsAssignableFrom(item.GetType()))
                {
                    dest.Add(item);
                }
                else //descubierto cuando la selectedItemType es un tipo enum y los items son int
                {
                    dest.Add(Convert.ChangeType(item, selectedItemType));
                }

            }
		}
		/// <summary>
		/// Add, delete, up and down need a selection in their list; add-all and delete-all need at
		/// least one item.
		/// </summary>
		private void OnIdle(object sender, EventArgs e)
		{
			buttonAdd.Enabled = listBoxElements.SelectedItems.Count > 0;
			buttonDelete.Enabled = listBoxSelected.SelectedItems.Count > 0;
			buttonUp.Enabled = listBoxSelected.SelectedItems.Count > 0;
			buttonDown.Enabled = listBoxSelected.SelectedItems.Count > 0;
            buttonAddAll.Enabled = listBoxElements.Items.Count > 0;
            buttonDeleteAll.Enabled = listBoxSelected.Items.Count > 0;
		}
		/// <summary>
		/// Creates an empty instance of the collection's runtime type, which needs a public
		/// parameterless constructor, and fills it from the right list.
		/// </summary>
		private void OnBtnOkClick(object sender, EventArgs e)
		{
			collection = (IList)Activator.CreateInstance(collection.GetType());
			CopyItems(listBoxSelected.Items, collection);
			DialogResult = DialogResult.OK;
			Close();
		}
		private void OnBtnCancelClick(object sender, EventArgs e)
		{
			Close();
		}
		private void OnBtnUpClick(object sender, EventArgs e)
		{
			try
			{
				swapping = true;
				listBoxSelected.BeginUpdate();
                ListBox.SelectedIndexCollection selectedIndices = listBoxSelected.SelectedIndices;
                foreach (int index in selectedIndices)
					SwapItems(index, listBoxSelected);
				listBoxSelected.EndUpdate();
			}
			finally
			{
				swapping = false;
			}
		}
		private void OnBtnDownClick(object sender, EventArgs e)
		{
			try
			{
				swapping = true;
				listBoxSelected.BeginUpdate();
                // SwapItems(i + 1) swaps item i with the one below it; when i is the last index,
                // the call does nothing.
                ListBox.SelectedIndexCollection selectedIndices = listBoxSelected.SelectedIndices;
				ArrayList invertedIndices = new ArrayList();
				// Invert order of selected items so the upper item doesn't
				// get pushed down immediately
                foreach (int i in selectedIndices)
					invertedIndices.Insert(0, i);
				// Then swap
                foreach (int i in invertedIndices)
					SwapItems(i + 1, listBoxSelected);
				listBoxSelected.EndUpdate();
			}
			finally
			{
				swapping = false;
			}
		}
		/// <summary>
		/// Reloads the full candidate list, which undoes the duplicate filtering, selects each
		/// moved-back item found there by IndexOf, and then empties the right list.
		/// </summary>
		private void OnBtnDeleteAllClick(object sender, EventArgs e)
		{
			try
			{
				removing = true;
                LoadItems(listBoxElements, candidatesCollection);
                // Now, select all corresponding items from listBoxElements
                listBoxElements.ClearSelected();
                foreach (object item in listBoxSelected.Items)
                {
                    int index = listBoxElements.Items.IndexOf(item);
                    if (index >= 0)
                        listBoxElements.SetSelected(index, true);
                }
                listBoxSelected.Items.Clear();
			}
			finally
			{
				removing = false;
			}
		}

		/// <summary>
		/// Each selected candidate is added to the end of the right list and selected. Removal from
		/// the candidates waits until after the loop, because SelectedItems would change during it;
		/// then the first remaining candidate is selected.
		/// </summary>
		private void OnButtonAddClick(object sender, EventArgs e)
		{
			ArrayList itemsToRemove = new ArrayList();
			listBoxSelected.ClearSelected();
            foreach (object item in listBoxElements.SelectedItems)
            {
                listBoxSelected.Items.Add(item);
                listBoxSelected.SetSelected(listBoxSelected.Items.Count - 1,true);
                itemsToRemove.Add(item);
            }
            if (CanDuplicateItem) return;
            foreach (object item in itemsToRemove)
            {
                listBoxElements.Items.Remove(item);
            }
            if (listBoxElements.Items.Count > 0)
            {
                listBoxElements.SelectedIndex = 0;
            }
		}
		private void OnButtonDeleteClick(object sender, EventArgs e)
		{
			// Items are copied out first because removing them changes SelectedItems. Without
			// duplicates, each item returns to the sorted candidate list, so its new position is
			// found with IndexOf before it is selected.
			ArrayList selectedItems = new ArrayList();
            foreach (object item in this.listBoxSelected.SelectedItems)
            {
                selectedItems.Add(item);
            }
			listBoxElements.ClearSelected();

            if (CanDuplicateItem)
            {
                foreach (object item in selectedItems)
                {
                    listBoxSelected.Items.Remove(item);
                }
            }
            else
            {
                foreach (object item in selectedItems)
                {
                    listBoxSelected.Items.Remove(item);
                    listBoxElements.Items.Add(item);
                    int index = listBoxElements.Items.IndexOf(item);
                    listBoxElements.SetSelected(index, true);
                }
            }
            if (listBoxSelected.Items.Count > 0)
            {
                listBoxSelected.SelectedIndex = 0;
            }

		}

		/// <summary>
		/// Appends and selects every candidate; the candidate list is emptied only when duplicates
		/// are not allowed.
		/// </summary>
		private void OnButtonAddAllClick(object sender, EventArgs e)
		{
			listBoxSelected.ClearSelected();
            foreach (object item in listBoxElements.Items)
            {
                listBoxSelected.Items.Add(item);
                listBoxSelected.SetSelected(listBoxSelected.Items.Count - 1, true);
            }
            if (CanDuplicateItem) return;
            listBoxElements.Items.Clear();
		}

		private void OnListBoxSelectedDoubleClick(object sender, EventArgs e)
		{
            MouseEventArgs ev = e as MouseEventArgs;
            // A negative index means the double-click landed on empty space, so nothing moves.
            if (this.listBoxSelected.IndexFromPoint(ev.X, ev.Y)<0) return;
            OnButtonDeleteClick(sender, e);
		}
		private void OnListBoxElementsDoubleClick(object sender, EventArgs e)
		{
            MouseEventArgs ev = e as MouseEventArgs;
            if (this.listBoxElements.IndexFromPoint(ev.X, ev.Y) < 0) return;
            OnButtonAddClick(sender, e);
		}

        private void OnListBoxMouseEnter(object sender, EventArgs e)
        {
            (sender as ListBox).Focus();
        }


	}
}
