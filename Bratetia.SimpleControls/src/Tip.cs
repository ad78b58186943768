/*
 * A label styled as a tooltip (info color, single border, autosize) that ShowTip places inside the
 * parent of a target control. The anchor point sits 20 pixels left of the target's right edge, at
 * its vertical middle. The alignment chooses which side of the tip rests on that point, and the
 * tip is then clamped horizontally inside the parent.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Bratetia.SimpleControls 
{
	/// <summary>
	/// Summary description for Tip.
	/// </summary>
	/// 
	public class Tip:Label
	{
		private System.ComponentModel.Container components = null;
		
		public Tip()
		{
			InitializeComponent();
			AutoSize=true;
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}
		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.BackColor = SystemColors.Info;
			this.BorderStyle = BorderStyle.FixedSingle;
		}
		#endregion
		public void ShowTip(Control c,ContentAlignment align)
		{
			// For example, a target with Right 200, Bottom 100 and Height 20 gives the anchor
			// (180, 90).
			Point pt=new Point(c.Right-20,c.Bottom-c.Height/2);
			Control p=c.Parent;
			// A target without a parent leaves the tip hidden and unplaced.
			if(p==null)
			{
				return;
			}
			// Added only once, so repeated calls reuse the same child.
			if(!p.Controls.Contains(this))
			{	
				p.Controls.Add(this);
			}
			BringToFront();
			SizeF sz=Size;
			int w=(int)sz.Width;
			int h=(int)sz.Height;
			// With the anchor (180, 90) and a 60 by 16 tip, BottomCenter gives (150, 74): centered
			// over the point with its bottom edge on it.
			if(align==ContentAlignment.BottomCenter)
			{
				Location=new Point(pt.X-w/2,pt.Y-h);
			}
			else if(align==ContentAlignment.BottomLeft)
			{
				Location=new Point(pt.X,pt.Y-h);
			}
			else if(align==ContentAlignment.BottomRight)
			{
				Location=new Point(pt.X-w,pt.Y-h);
			}
			else if(align==ContentAlignment.MiddleCenter)
			{
				Location=new Point(pt.X-w/2,pt.Y-h/2);
			}
			else if(align==ContentAlignment.MiddleLeft)
			{
				Location=new Point(pt.X,pt.Y-h/2);
			}
			else if(align==ContentAlignment.MiddleRight)
			{
				Location=new Point(pt.X-w,pt.Y-h/2);
			}
			else if(align==ContentAlignment.TopCenter)
			{
				Location=new Point(pt.X-w/2,pt.Y);
			}
			else if(align==ContentAlignment.TopLeft)
			{
				Location=new Point(pt.X,pt.Y);
			}
			else
			{
				Location=new Point(pt.X-w,pt.Y);
			}
			// The right edge is clamped before the left, so a tip wider than its parent ends up at
			// Left 0.
			if(Right>p.Width)
			{
				Left=p.Width-Width;
			}
			if(Left<0)
			{
				Left=0;
			}

			Show();
		}
	}
}
