/*
 * Wraps a RoundedSupport that holds every look setting and does the painting. Each property of the
 * panel only forwards its value to that object and calls Invalidate, so the next paint uses the
 * new value. All drawing happens in OnPaintBackground: the base class first paints the parent's
 * pixels because its own back colour is Transparent, and RoundedSupport then draws the rounded
 * fill and border over them.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ZenlaVo.Common.WinControls
{
   /// <summary>
   /// Panel painted by RoundedSupport: rounded corners (CurveMode, CurveRadius), a fill running from
   /// BackColor to BackColor2 and an optional border. Outside the rounded outline the parent shows
   /// through.
   /// </summary>
   public class RoundedPanel : Panel
   {
      private readonly RoundedSupport support;

      public RoundedPanel()
      {
         support = new RoundedSupport(this);
         // BackColor2 defaults to BackColor, so the gradient paints a plain fill until BackColor2
         // is set.
         support.LinearGradientUse = true;
         // SupportsTransparentBackColor is needed before base.BackColor can be set to Transparent.
         // ResizeRedraw repaints the whole control on every resize, so the rounded outline follows
         // the new size.
         SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.ResizeRedraw |
                  ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint, true);
         // The colour the panel reports lives in support, so the base class keeps Transparent and
         // paints what lies behind.
         base.BackColor = Color.Transparent;
      }

      [DefaultValue(typeof(Color), "Control")]
      public override Color BackColor
      {
         get { return support.BackColor; }
         set { support.BackColor = value; Invalidate(); }
      }
      [DefaultValue(typeof(Color), "Control")]
      public Color BackColor2
      {
         get { return support.BackColor2; }
         set { support.BackColor2 = value; Invalidate(); }
      }
      [DefaultValue(CornerCurveMode.None)]
      public CornerCurveMode CurveMode
      {
         get { return support.CurveMode; }
         set { support.CurveMode = value; Invalidate(); }
      }
      [DefaultValue(RoundedSupport.DefaultCurveRadius)]
      public int CurveRadius
      {
         get { return support.CurveRadius; }
         set { support.CurveRadius = value; Invalidate(); }
      }
      [DefaultValue(LinearGradientMode.Horizontal)]
      public LinearGradientMode LinearGradientMode
      {
         get { return support.LinearGradientMode; }
         set { support.LinearGradientMode = value; Invalidate(); }
      }
      /// <summary>
      /// Hides Panel's own BorderStyle, which stays None, so the base never draws a square border
      /// over the rounded one.
      /// </summary>
      [DefaultValue(BorderStyle.None)]
      public new BorderStyle BorderStyle
      {
         get { return support.BorderStyle; }
         set { support.BorderStyle = value; Invalidate(); }
      }
      [DefaultValue(1)]
      public int BorderWidth
      {
         get { return support.BorderWidth; }
         set { support.BorderWidth = value; Invalidate(); }
      }
      [DefaultValue(typeof(Color), "WindowFrame")]
      public Color BorderColor
      {
         get { return support.BorderColor; }
         set { support.BorderColor = value; Invalidate(); }
      }

      protected override void OnPaintBackground(PaintEventArgs e)
      {
         // Must run first: the base paints the parent's background, and RoundedSupport paints on
         // top of it.
         base.OnPaintBackground(e);
         support.PaintBackground(e.Graphics);
      }
   }
}
