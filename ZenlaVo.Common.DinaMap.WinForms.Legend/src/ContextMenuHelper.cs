using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZenlaVo.Common.DinaMap.WinForms.Legend {
    /// <summary>
    /// Destined to add or remove items of contextMenu without need to select each between the Controls.
    /// for example if I want to remove next Separator after 'X', I need to foreach all controls in 'Y' 
    ///  and remove the separator...
    /// </summary>
    public class ContextMenuHelper {
        /// <summary>
        /// Create the Helper
        /// </summary>
        /// <param name="contextMenuStrip">ContextMenu to handle</param> 
        public ContextMenuHelper(ContextMenuStrip contextMenuStrip) {
            ContextMenuStrip = contextMenuStrip;
        }
        /// <summary>
        /// Delete all elements inside contextMenu, remaining empty
        /// </summary>
        public void Clear() {
            ContextMenuStrip.Items.Clear();
        }
        /// <summary>
        /// The internal ContextMenuStrip which it handles
        /// </summary>
        public ContextMenuStrip ContextMenuStrip { get; private set; }
        /// <summary>
        ///  Quantity of items inside contextMenu
        /// </summary>
        public int Count {
            get {
                return ContextMenuStrip.Items.Count;
            }
        }
        /// <summary>
        /// Create SubMenu with text
        /// </summary>
        /// <param name="text">Caption of submenu</param>
        /// <returns>Returns the item of SubMenu</returns>
        public ToolStripMenuItem CreateSubMenu(string text) {
            // The submenu is not attached to the menu here; the caller adds it with
            // AddItem(ToolStripMenuItem) after filling it.
            return new ToolStripMenuItem(text);
        }
        /// <summary>
        /// Adds an item in contextmenu
        /// </summary>
        /// <param name="text">text of the item</param>
        /// <param name="image">icon of item</param>
        /// <param name="handler">handle to Click event</param>
        public void AddItem(String text, Image image, EventHandler handler) {
            ContextMenuStrip.Items.Add(text, image, handler);
        }
        /// <summary>
        /// Adds an item in contextmenu
        /// </summary>
        /// <param name="submenu">SubMenu to add</param>
        /// <param name="text">text of the item</param>
        /// <param name="image">icon of item</param>
        /// <param name="handler">handle to Click event</param>
        public void AddItem(ToolStripMenuItem submenu, String text, Image image, EventHandler handler) {
            submenu.DropDownItems.Add(text, image, handler);
        }
        /// <summary>
        /// Adds an item separator in contextmenu
        /// </summary>
        public void AddSep() {
            // Adding the text "-" makes the ToolStrip create a ToolStripSeparator instead of a
            // menu item, which is what the CleanSep passes look for.
            ContextMenuStrip.Items.Add("-");
        }
        /// <summary>
        /// Adds an item separator in a submenu item
        /// </summary>
        /// <param name="submenu">SubMenu to add the Separator</param>
        public void AddSep(ToolStripMenuItem submenu) {
            // Same "-" rule as AddSep, applied to the submenu's drop-down items.
            submenu.DropDownItems.Add("-");
        }
        /// <summary>
        /// Adds an item dynamically creatred, for example to add a myDynamicedMenuItem with click operation
        /// </summary>
        /// <param name="submenu">cunstructed submenu</param>
        public void AddItem(ToolStripMenuItem submenu) {
            ContextMenuStrip.Items.Add(submenu);
        }

        /// <summary>
        /// Cleans Separators in context menu that haven't any item next to it
        /// </summary>
        public void CleanSep() {
            // Call after building the menu, when items may have been left out conditionally, so no
            // separator sits at an edge or next to another one.
            CleanSep(ContextMenuStrip.Items);
        }
        /// <summary>
        /// Cleans Separators in submenu that haven't any item next to it
        /// </summary>
        /// <param name="submenu">SubMenu to clean</param>
        public void CleanSep(ToolStripMenuItem submenu) {
            CleanSep(submenu.DropDownItems);
        }
        /// <summary>
        /// Cleans Separators in items collection that haven't any item next to it
        /// </summary>
        /// <param name="items">Collection of items</param>
        private static void CleanSep(ToolStripItemCollection items) {
            // Order matters: trimming the ends first means the final pass only has to collapse
            // runs of separators left between real items.
            TrimStartMenuSep(items);
            TrimEndMenuSep(items);
            TrimMenuSep(items);
        }
        /// <summary>
        /// Cleans Separator in between double separators
        /// </summary>
        /// <param name="items">Collection of items</param>
        private static void TrimMenuSep(ToolStripItemCollection items) {
            // Walks backwards so that RemoveAt does not shift the items still to be visited; a run
            // of three separators collapses to one, keeping the first of the run.
            for (int i = items.Count - 1; i >= 1; --i) {
                if ((items[i] is ToolStripSeparator) && (items[i - 1] is ToolStripSeparator)) {
                    items.RemoveAt(i);
                }
            }
        }
        /// <summary>
        /// Cleans Separator at the start of the contextMenu or submenu
        /// </summary>
        /// <param name="items">Collection of items</param>
        private static void TrimStartMenuSep(ToolStripItemCollection items) {
            // On a collection holding only separators this empties it, so the end trim and the
            // pair pass then see Count 0 and do nothing.
            while ((items.Count > 0) && (items[0] is ToolStripSeparator)) {
                items.RemoveAt(0);
            }
        }
        /// <summary>
        /// Cleans Separator in the end of the contextMenu or submenu
        /// </summary>
        /// <param name="items">Collection of items</param>
        private static void TrimEndMenuSep(ToolStripItemCollection items) {
            // Re-reads Count on every pass because each removal shortens the collection.
            while ((items.Count > 0) && (items[items.Count - 1] is ToolStripSeparator)) {
                items.RemoveAt(items.Count - 1);
            }
        }
    }
}
