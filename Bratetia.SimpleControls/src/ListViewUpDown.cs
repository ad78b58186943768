/*
 * Pairs an Up and a Down button that move the selected items of an attached ListView one place at
 * a time. Each move swaps a selected item with its neighbour: the neighbour is removed, a blank
 * placeholder is inserted on the other side and is then replaced by the removed item. If the
 * selection already includes the first row (Up) or the last row (Down), the click moves nothing,
 * so a selected block is never split.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Bratetia.SimpleControls
{
    public class ListViewUpDown : System.Windows.Forms.UserControl
    {
        private System.Windows.Forms.Button btn_Down;
        private System.Windows.Forms.Button btn_Up;
        private System.ComponentModel.Container components;
        private System.Drawing.Color buttonColor = System.Drawing.SystemColors.Control;
        private System.Windows.Forms.ListView listView;

        public ListViewUpDown()
        {
            this.InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// Both buttons are 32 by 30 pixels and docked to the top, with btn_Up at 0 and btn_Down at
        /// 30 inside a 32 by 176 control; their images come from the resources of this type.
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ListViewUpDown));
            this.btn_Down = new System.Windows.Forms.Button();
            this.btn_Up = new System.Windows.Forms.Button();
            base.SuspendLayout();
            this.btn_Down.Dock = System.Windows.Forms.DockStyle.Top;
            this.btn_Down.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btn_Down.ForeColor = System.Drawing.Color.Blue;
            this.btn_Down.Image = (System.Drawing.Image)resources.GetObject("btn_Down.Image");
            this.btn_Down.Location = new System.Drawing.Point(0, 30);
            this.btn_Down.Name = "btn_Down";
            this.btn_Down.Size = new System.Drawing.Size(0x20, 30);
            this.btn_Down.TabIndex = 5;
            this.btn_Down.Click += new System.EventHandler(this.btn_Down_Click);
            this.btn_Up.Dock = System.Windows.Forms.DockStyle.Top;
            this.btn_Up.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btn_Up.ForeColor = System.Drawing.Color.Blue;
            this.btn_Up.Image = (System.Drawing.Image)resources.GetObject("btn_Up.Image");
            this.btn_Up.Location = new System.Drawing.Point(0, 0);
            this.btn_Up.Name = "btn_Up";
            this.btn_Up.Size = new System.Drawing.Size(0x20, 30);
            this.btn_Up.TabIndex = 4;
            this.btn_Up.Click += new System.EventHandler(this.btn_Up_Click);
            base.Controls.Add(this.btn_Down);
            base.Controls.Add(this.btn_Up);
            base.Name = "ListViewUpDown";
            base.Size = new System.Drawing.Size(0x20, 0xb0);
            base.ResumeLayout(false);
        }

        public System.Windows.Forms.ListView ListView
        {
            get { return listView; }
            set { listView = value; }
        }

        /// <summary>
        /// The field starts as SystemColors.Control, but that colour reaches the buttons only when
        /// this setter runs.
        /// </summary>
        public System.Drawing.Color ButtonColor
        {
            get { return buttonColor; }
            set
            {
                buttonColor = value;
                this.btn_Down.BackColor = this.buttonColor;
                this.btn_Up.BackColor = this.buttonColor;
            }
        }

        private void btn_Up_Click(object sender, System.EventArgs e)
        {
            if (this.listView != null)
            {
                this.listView.BeginUpdate();

                System.Windows.Forms.ListView.SelectedIndexCollection indices = listView.SelectedIndices;

                if (!indices.Contains(0))
                {
                    System.Windows.Forms.ListViewItem temp;
                    foreach (int selectedIndex in indices)
                    {
                        if (selectedIndex > 0)
                        {
                            // Example: for items A, B, C with C selected at 2, B is taken, removal
                            // leaves A, C, the blank lands at 2 and B replaces it, giving A, C, B.
                            temp = listView.Items[selectedIndex - 1];
                            listView.Items.RemoveAt(selectedIndex - 1);
                            listView.Items.Insert(selectedIndex, "");
                            listView.Items[selectedIndex] = temp;
                        }
                    }
                }

                this.listView.EndUpdate();
            }
        }

        private void btn_Down_Click(object sender, System.EventArgs e)
        {
            if (this.listView != null)
            {
                this.listView.BeginUpdate();

                System.Windows.Forms.ListView.SelectedIndexCollection indices = this.listView.SelectedIndices;

                int lastIndex = this.listView.Items.Count - 1;

                if (!indices.Contains(lastIndex))
                {
                    System.Windows.Forms.ListViewItem temp;

                    // Going through the selection from its end moves the lower items first; for A,
                    // B, C with A selected, B is removed, the blank goes to 0 and becomes B,
                    // giving B, A, C.
                    for (int i = indices.Count - 1; i >= 0; i--)
                    {
                        int selectedIndex = indices[i];

                        if (selectedIndex < lastIndex)
                        {
                            temp = this.listView.Items[selectedIndex + 1];
                            this.listView.Items.RemoveAt(selectedIndex + 1);
                            this.listView.Items.Insert(selectedIndex, "");
                            this.listView.Items[selectedIndex] = temp;
                        }
                    }
                }

                this.listView.EndUpdate();
            }
        }
    }
}
