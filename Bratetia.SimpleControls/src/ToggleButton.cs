/*
 * Makes the ToggleButtons that share a parent act as a radio group. Clicking one, or setting
 * Pushed to true, marks it pushed with a lighter color and unpushes every other ToggleButton in
 * that parent. A button whose Tag is a Control shows that control only while pushed, so the group
 * can switch panels. The group is rebuilt from the parent's children on each push.
 */
using System;
using System.Drawing;
using System.Resources;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace Bratetia.SimpleControls
{
	/// <summary>
	/// Summary description for ToggleButton.
	/// </summary>
	public class ToggleButton : Button
	{
        private System.ComponentModel.Container components = null;
        private bool pushed;
        private Color baseColor;
        private Color pushedColor;
        /// <summary>
        /// Cache of the group, refilled by GetGoupOfButtons; it stays empty until the button has a
        /// parent.
        /// </summary>
        private ToggleButton[] buttons = new ToggleButton[0];

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ToggleButton));
            this.SuspendLayout();
            // 
            // ToggleButton
            // 
            this.Image = ((System.Drawing.Image)(resources.GetObject("$this.Image")));
            this.Size = new System.Drawing.Size(92, 36);
            this.Text = "ToggleButton";
            this.Click += new EventHandler(this.ToggleButton_Click);
            this.ResumeLayout(false);
        }
        #endregion

        public ToggleButton():base()
		{
			InitializeComponent();
            // Not selectable, so clicking does not move focus to the button.
            SetStyle(ControlStyles.Selectable, false);
			baseColor=BackColor;
			// Blends each channel three quarters toward white: a channel of 0 becomes 191, and 200
			// becomes 241.
			pushedColor=Color.FromArgb((765+BackColor.R)/4,(765+BackColor.G)/4,(765+BackColor.B)/4);
			if(Pushed)
			{
				Push(this);
			}
		}
		public bool Pushed
		{
			get
			{
				return pushed;
			}
			set
			{
				// Setting false clears only this button; no other button in the group becomes
				// pushed.
				if(value!=pushed)
				{
					if(value)
					{
						Push(this);
					}
					else
					{
						pushed=false;
						BackColor=baseColor;
						if(Tag is Control)
						{
							((Control)Tag).Visible=false;
						}
						Invalidate();
					}
				}
			}
		}
		/// <summary>
		/// Desactiva todos los del grupo dejando pulsado el que entra como parámetro
		/// </summary>
		/// <param name="pushed"></param>
		private void Push(ToggleButton pushed)
		{
			// Every button in the group takes the pushed button's own base and pushed colors, not
			// its own colors.
			GetGoupOfButtons();
			foreach(ToggleButton b in buttons)
			{
                if (b == pushed)
                {
                    b.pushed = true;
                    b.BackColor = pushed.pushedColor;
                }
                else
                {
                    b.pushed = false;
                    b.BackColor = pushed.baseColor;
                }
                if (b.Tag is Control)
                {
                    ((Control)b.Tag).Visible = b.Pushed;

                }
                b.Invalidate();
            }
		}

		// Busca los del grupo
		private void GetGoupOfButtons()
		{
			// Without a parent the previous array is kept, which is empty at first, so Push
			// changes nothing.
			if(Parent!=null)
			{
				ArrayList al=new ArrayList();
				foreach(Control c in Parent.Controls)
				{
					if(c is ToggleButton)
					{
						al.Add(c);
					}
				}
				if(al.Count==0)
				{
					al.Add(this);
				}
				buttons=new ToggleButton[al.Count];
				al.CopyTo(buttons);
			}
		}

        /// <summary>
        /// Clicking an already pushed button keeps it pushed, so a click never clears the group.
        /// </summary>
        private void ToggleButton_Click(object sender, EventArgs e)
        {
            Push(this);
        }

    }
}
