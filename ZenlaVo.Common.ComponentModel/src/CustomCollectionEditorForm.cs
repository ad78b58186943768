/*
 * Dialog that edits an IList as a list box of items next to a property grid, where the user can
 * delete, reorder, duplicate and change items before committing. Setting Collection fills the list
 * box with each element passed through Types.Helpers.Clone, selects the first item and enables Add
 * by the element type's ReadOnly attributes. OK builds a fresh list of the collection's runtime
 * type from the list box contents, while Cancel leaves Collection untouched. For an element type
 * named BoxSridUi, adding goes through a secondary CustomListEditorForm, and removed items are
 * moved into that form's candidates.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
#pragma warning disable 67

namespace ZenlaVo.Common.ComponentModel{

    public partial class CustomCollectionEditorForm : Form{

        /// <summary>
        /// These static fields are initialised before the static constructor body runs, so they
        /// hold these texts when TranslateMessages is called for this form type.
        /// </summary>
        private static string MSG_DeleteAll = "Se eliminarán todos los  elementos.";
        private static string MSG_DeleteAllCaption = "Colección";
        private static string MSG_NoLayers = "El origen de datos seleccionado no contiene ninguna capa.";
        private static string MSG_SelectOneItem = "Para duplicar debe seleccionar un único elemento.";

        static CustomCollectionEditorForm(){
            Types.Helpers.TranslateMessages<CustomCollectionEditorForm>();
        }

        /// <summary>
        /// These flags are true only while a move or remove handler runs; during that time
        /// OnSelectedIndexChanged leaves the property grid alone while selections shift.
        /// </summary>
        private bool swapping;
        private bool removing;
        private IList collection;
        /// <summary>
        /// Element type of the edited list, taken from GetItemType; it stays object until
        /// Collection is first set.
        /// </summary>
        private Type listItemType = typeof(object);
        /// <summary>
        /// Secondary editor, created by LoadItems the first time the element type is named
        /// BoxSridUi and reused after that; the Add handler depends on it for that type.
        /// </summary>
        private CustomListEditorForm form;

        public CustomCollectionEditorForm(){
            InitializeComponent();
            lbItems.Items.Clear();
        }

        public IList Collection{
            get { return collection; }
            set{
                collection = value;
                listItemType = GetItemType(value);
                // The clone button is hidden unless the element type's name is Image, compared
                // case-insensitively.
                if (!String.Equals(listItemType.Name, "Image", StringComparison.InvariantCultureIgnoreCase)){
                    btnClone.Visible = false;
                }
                LoadItems();
            }
        }

        public IList CandidatesCollection { get; set; }

        protected virtual Type GetItemType(IList coll){
            // Reads the return type of the list's public Item indexer, e.g. string for a
            // List<string>; it is virtual so a subclass can supply the type another way.
            return coll.GetType().GetProperty("Item").PropertyType;
        }

        protected virtual object CreateInstance(Type itemType){
            // Passing true lets a non-public parameterless constructor be used.
            return Activator.CreateInstance(itemType, true);
        }

        private void LoadItems(){
            if (collection != null){
                CopyItemsToListBox();
                OnUpdateButtons();

                // The window title comes from a Caption property on the list itself if it has one,
                // otherwise the default title is used.
                var nameProperty = collection.GetType().GetProperty("Caption");
                Text = nameProperty != null ? nameProperty.GetValue(collection, null).ToString() : "Editor de Colecciones";

                // Setting index 0 raises SelectedIndexChanged, which loads the grid; an empty list
                // clears the grid instead.
                if (lbItems.Items.Count > 0){
                    lbItems.SelectedIndex = 0;
                }
                else{
                    propGrid.SelectedObject = null;
                }
                if (listItemType != null && String.Equals(listItemType.Name, "BoxSridUi", StringComparison.InvariantCultureIgnoreCase)){
                    if (form == null){
                        form = new CustomListEditorForm();
                    }
                    // The secondary form gets the results of Helpers.Clone of both lists on every
                    // load, so its lists are built fresh from the current Collection and
                    // CandidatesCollection.
                    form.CandidatesCollection = (IList)Types.Helpers.Clone(CandidatesCollection);
                    form.Collection = (IList)Types.Helpers.Clone(collection);
                }
            }
        }

        /// <summary>
        /// Swaps item i with item i-1 and carries each item's selected state along, so the
        /// selection follows the moved item; i must be in 1..Count-1, otherwise nothing happens.
        /// Example: A,B,C with B selected, SwapItems(1) gives B,A,C with B still selected.
        /// </summary>
        private void SwapItems(int i){
            if (i > 0 && i < lbItems.Items.Count){
                var temp = lbItems.Items[i];
                bool curTemp = lbItems.GetSelected(i);
                bool prevTemp = lbItems.GetSelected(i - 1);
                lbItems.Items[i] = lbItems.Items[i - 1];
                lbItems.SetSelected(i, prevTemp);
                lbItems.Items[i - 1] = temp;
                lbItems.SetSelected(i - 1, curTemp);
            }
        }

        /// <summary>
        /// The list box receives the result of Helpers.Clone for each element, and these are the
        /// objects the grid edits and OK copies out.
        /// </summary>
        private void CopyItemsToListBox(){
            lbItems.BeginUpdate();
            lbItems.Items.Clear();
            foreach (object item in collection){
                lbItems.Items.Add(Types.Helpers.Clone(item));
            }
            lbItems.EndUpdate();
        }

        /// <summary>
        /// Replaces the contents of dest with the items of source, in order and as the same
        /// references.
        /// </summary>
        private void CopyItems(IList source, IList dest){
            lbItems.BeginUpdate();
            dest.Clear();
            foreach (object item in source){
                dest.Add(item);
            }
            lbItems.EndUpdate();
        }

        /// <summary>
        /// Add is enabled if at least one public property of the element type is not fully marked
        /// ReadOnly(true). For each property, ro is true only if it has ReadOnly attributes and
        /// every one says IsReadOnly, and the loop stops at the first property that fails. Example:
        /// Id [ReadOnly(true)] then Name with no attribute gives ro false at Name, so Add is
        /// enabled. A type with no public properties leaves ro true and disables Add.
        /// </summary>
        private void OnUpdateButtons(){
            bool ro = true;
            PropertyInfo[] properties = (listItemType.GetProperties());
            foreach (PropertyInfo prop in properties){
                object[] attr = (prop.GetCustomAttributes(typeof (ReadOnlyAttribute), true));
                ro = attr.Length != 0;
                foreach (ReadOnlyAttribute readOnlyAttribute in attr){
                    ro = ro && readOnlyAttribute.IsReadOnly;
                }
                if (!ro){
                    break;
                }
            }
            buttonAdd.Enabled = !ro;
        }

        // button events (Ok, Cancel, Add, Remove, Up and Down)

        private void OnBtnOkClick(object sender, EventArgs e){
            // A new list of the same runtime type is created, which needs a public parameterless
            // constructor, and filled from the list box; the editor reads it through Collection
            // after OK.
            collection = (IList)Activator.CreateInstance(collection.GetType());
            CopyItems(lbItems.Items, collection);
            DialogResult = DialogResult.OK;
            Close();
        }

        private void OnBtnCancelClick(object sender, EventArgs e){
            // No DialogResult is set here, so ShowDialog does not return OK and the editor keeps
            // its original value.
            Close();
        }

        private void OnBtnAddClick(object sender, EventArgs e){
            if (listItemType != null && String.Equals(listItemType.Name, "BoxSridUi", StringComparison.InvariantCultureIgnoreCase)){
                // Assigning the property its own value runs its setter again before the dialog is
                // shown.
                form.Collection = form.Collection;
                if (form.ShowDialog() == DialogResult.OK){
                    // On OK the list box is rebuilt from the secondary form's list and the grid
                    // selection is cleared.
                    lbItems.Items.Clear();
                    foreach (object obj in form.Collection){
                        lbItems.Items.Add(obj);
                    }
                    propGrid.SelectedObjects = null;
                }
            }
            if (lbItems.Items.Count > 0 && lbItems.SelectedItems.Count == 0){
                lbItems.SelectedIndex = 0;
            }
        }

        private object GetNewItem(string layer, Types.Sources.ISource source){

            object newItem = CreateInstance(listItemType);

            PropertyInfo prop = listItemType.GetProperty("SourceUri");
            if (prop != null){
                prop.SetValue(newItem, source.SourceUri.OriginalString, null);
            }
            prop = listItemType.GetProperty("SourceLayerName");
            if (prop != null){
                prop.SetValue(newItem, layer, null);
            }
            prop = listItemType.GetProperty("SourceQueryName");
            if (prop != null){
                prop.SetValue(newItem, layer, null);
            }
            prop = listItemType.GetProperty("LayerName");
            if (prop != null){
                string layerAlias = GetLayerAlias(layer, prop);
                prop.SetValue(newItem, layerAlias, null);
            }
            prop = listItemType.GetProperty("QueryName");
            if (prop != null){
                string layerAlias = GetLayerAlias(layer, prop);
                prop.SetValue(newItem, layerAlias, null);
            }
            prop = listItemType.GetProperty("ProviderClass");
            Type type1 = source.GetType();
            prop.SetValue(newItem, type1.Name, null);

            prop = listItemType.GetProperty("GeometryType");
            if (prop != null){
                Types.Geometry.GeometryType geomType = source.GetGeometryType(layer);
                prop.SetValue(newItem, geomType, null);
            }

            // Para las tiendas de mosaicos, acá seteo el srid y el path de las TilesSrid
            if (source is Types.Sources.ITileStoreSource){
                int[] srids = ((Types.Sources.ITileStoreSource)source).GetSrids(layer);
                if (srids != null){
                    prop = listItemType.GetProperty("TilesSRID");
                    if (prop != null){
                        var l = new System.Collections.Generic.List<int>();
                        l.AddRange(srids);
                        prop.SetValue(newItem, l, null);
                    }
                }
                prop = listItemType.GetProperty("TilesRootDir");
                if (prop != null){
                    prop.SetValue(newItem, source.SourceUri.OriginalString, null);
                }
                prop = listItemType.GetProperty("SourceUri");
                if (prop != null){
                    prop.SetValue(newItem, "@generatedTiles", null);
                }
            }
            return newItem;
        }

        /// <summary>
        /// Returns layer unless some list box item already has that value in pi (case-insensitive).
        /// In that case it tries layer-0, layer-1 and so on, rescanning every item after each
        /// change. Example: existing "Roads" and "roads-0" give "Roads-1".
        /// </summary>
        private string GetLayerAlias(string layer, PropertyInfo pi){
            string result = layer;
            int index = 0;

            bool blnFound;
            do{
                blnFound = false;
                foreach (object itm in lbItems.Items){
                    object val = pi.GetValue(itm, null);
                    if (val != null && String.Equals(result, val.ToString(), StringComparison.InvariantCultureIgnoreCase)){
                        result = layer + "-" + index++;
                        blnFound = true;
                        break;
                    }
                }
            } while (blnFound);
            return result;
        }

        private void OnBtnRemoveClick(object sender, EventArgs e){
            try{
                removing = true;
                var array = new System.Collections.ArrayList();
                // Inserting at the front reverses the order so the highest index is removed first,
                // which keeps the lower indices valid; e.g. a selection of 1 and 3 removes 3, then
                // 1.
                foreach (int i in lbItems.SelectedIndices){
                    array.Insert(0, i);
                }
                foreach (int i in array){
                    object item = lbItems.Items[i];
                    // When the secondary form exists, each removed item leaves its list and is
                    // added to its candidates unless already there.
                    if (form != null){
                        form.Collection.Remove(item);
                        if (!form.CandidatesCollection.Contains(item)){
                            form.CandidatesCollection.Add(item);
                        }
                    }
                    lbItems.Items.RemoveAt(i);
                }
                propGrid.SelectedObjects = null;
                // After removal the first remaining item is selected if nothing else is, which
                // reloads the grid once removing is cleared.
                if (lbItems.Items.Count > 0 && lbItems.SelectedItems.Count == 0){
                    lbItems.SelectedIndex = 0;
                }
            } finally{
                removing = false;
            }

        }

        private void OnBtnDeleteAllClick(object sender, EventArgs e){
            try{
                if (MessageBox.Show(MSG_DeleteAll, MSG_DeleteAllCaption, MessageBoxButtons.OKCancel) !=
                    DialogResult.OK){
                    return;
                }
                removing = true;
                // Runs only after the user confirms, and walks from the end so each RemoveAt
                // leaves the indices still to visit unchanged.
                for (int i = lbItems.Items.Count - 1; i >= 0; i--){
                    object item = lbItems.Items[i];
                    if (form != null){
                        form.Collection.Remove(item);
                        if (!form.CandidatesCollection.Contains(item)){
                            form.CandidatesCollection.Add(item);
                        }
                    }
                    lbItems.Items.RemoveAt(i);
                }
                propGrid.SelectedObjects = null;
            } finally{
                removing = false;
            }
        }

        private void OnBtnUpClick(object sender, EventArgs e){
            try{
                swapping = true;
                lbItems.BeginUpdate();
                // edge counts the selected items already packed at the top, which cannot move up.
                // Example: a selection of 0,1,3 skips 0 and 1 (edge becomes 2) and swaps 3 with 2.
                int edge = 0;
                foreach (int i in lbItems.SelectedIndices){
                    if (i == edge){
                        edge++;
                        continue;
                    }
                    SwapItems(i);
                }
                lbItems.EndUpdate();
            } finally{
                swapping = false;
            }
        }

        private void OnBtnDownClick(object sender, EventArgs e){
            try{
                swapping = true;
                lbItems.BeginUpdate();
                var selectedIndexes = lbItems.SelectedIndices;
                var array = new System.Collections.ArrayList();
                // The reversed copy moves items bottom first, and edge skips selected items
                // already packed at the bottom. Example: with 5 items and 1,3,4 selected, 4 and 3
                // stay put and SwapItems(2) moves item 1 down to 2.
                foreach (int i in selectedIndexes){
                    array.Insert(0, i);
                }
                int edge = lbItems.Items.Count - 1;
                foreach (int i in array){
                    if (i == edge){
                        edge--;
                        continue;
                    }
                    SwapItems(i + 1);
                }
                lbItems.EndUpdate();
            } finally{
                swapping = false;
            }
        }

        private void OnBtnCloneClick(object sender, EventArgs e){
            var selecteds = lbItems.SelectedItems;
            // Duplicating needs exactly one selected item; otherwise the user is told and nothing
            // changes.
            if (selecteds.Count != 1){
                MessageBox.Show(MSG_SelectOneItem, MSG_DeleteAllCaption, MessageBoxButtons.OK);
                return;
            }
            object newItem = Types.Helpers.Clone(selecteds[0]);
            var prop = newItem.GetType().GetProperty("Name");
            if (prop != null){
                var name = prop.GetValue(newItem, null);
                if (name != null){
                    // Example: a Name of "Roads" becomes "Copia de Roads", and the copy is
                    // inserted right after the selected item.
                    string newName = "Copia de " + name;
                    prop.SetValue(newItem, newName, null);
                }
            }
            lbItems.Items.Insert(lbItems.SelectedIndex +1, newItem);
        }

        private void OnSelectedIndexChanged(object sender, EventArgs e){
            if (sender != null && !swapping && !removing){
                // All selected items go to the grid at once, so shared properties of several items
                // can be edited together.
                var interfaces = new object[lbItems.SelectedItems.Count];
                lbItems.SelectedItems.CopyTo(interfaces, 0);
                propGrid.SelectedObjects = interfaces;
            }
        }

        private void CustomCollectionEditorForm_VisibleChanged(object sender, EventArgs e){
            // When shown over another instance of this form, the dialog is placed 20 pixels right
            // and down from it, e.g. (100,80) becomes (120,100); otherwise it is centred on the
            // screen.
            if (sender != null && Visible && Form.ActiveForm != null){
                Form F = Form.ActiveForm;
                if (F is CustomCollectionEditorForm){
                    Point loc = F.Location;
                    loc.Offset(20, 20);
                    Location = loc;
                }
                else{
                    CenterToScreen();
                }
            }
        }

        private void OnPropertyValueChanged(object s, PropertyValueChangedEventArgs e){
            // After a grid edit, the selected item is removed and reinserted at the same index so
            // the list box redraws its text, then it is selected again.
            int idx = lbItems.SelectedIndex;
            object instance = lbItems.SelectedItem;
            lbItems.Items.Remove(instance);
            lbItems.Items.Insert(idx, instance);
            lbItems.SelectedIndex = idx;
        }
    }
}
