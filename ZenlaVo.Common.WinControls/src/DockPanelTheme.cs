/*
 * Gives DockPanelSuite a theme that reuses the default theme's factories for everything except the
 * pane caption and the tab strip. The constructor builds a short-lived DockPanel only to read its
 * default extender, then swaps in its own two factories. Each pane gets a Caption and a Strip,
 * which are its own controls. The caption's CloseButton closes the pane's active window. Both
 * controls paint with system colours and repaint whenever the pane reports a change.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace ZenlaVo.Common.WinControls
{
   /// <summary>
   /// Dock theme for DockPanel.Theme: DockPanelSuite refuses to show contents in a panel that keeps
   /// its internal default theme, so this theme takes over the default theme's factories. The
   /// default theme draws no pane caption and no tabs, so those two are the theme's own: a caption
   /// with the pane's text and a close button, and a tab for each window when several share a pane.
   /// </summary>
   public class DockPanelTheme : ThemeBase
   {
      /// <summary>
      /// The factory objects are taken from a temporary panel's default theme. They are still used
      /// after that panel is disposed, because only the factory references are kept.
      /// </summary>
      public DockPanelTheme()
      {
         using (DockPanel panel = new DockPanel())
         {
            DockPanelExtender source = panel.Theme.Extender;
            Extender.AutoHideStripFactory = source.AutoHideStripFactory;
            Extender.AutoHideWindowFactory = source.AutoHideWindowFactory;
            Extender.WindowSplitterControlFactory = source.WindowSplitterControlFactory;
            Extender.DockWindowFactory = source.DockWindowFactory;
            Extender.DockPaneSplitterControlFactory = source.DockPaneSplitterControlFactory;
            // These two factories replace the default ones. All the other factories are copied
            // unchanged from the default theme.
            Extender.DockPaneCaptionFactory = new CaptionFactory();
            Extender.DockPaneStripFactory = new StripFactory();
            Extender.DockIndicatorFactory = source.DockIndicatorFactory;
            Extender.DockOutlineFactory = source.DockOutlineFactory;
            Extender.PaneIndicatorFactory = source.PaneIndicatorFactory;
            Extender.PanelIndicatorFactory = source.PanelIndicatorFactory;
         }
      }

      private class CaptionFactory : DockPanelExtender.IDockPaneCaptionFactory
      {
         public DockPaneCaptionBase CreateDockPaneCaption(DockPane pane)
         {
            return new Caption(pane);
         }
      }

      private class StripFactory : DockPanelExtender.IDockPaneStripFactory
      {
         public DockPaneStripBase CreateDockPaneStrip(DockPane pane)
         {
            return new Strip(pane);
         }
      }

      /// <summary>
      /// The pane's caption: its text, highlighted while the pane is active, and a close button
      /// that closes the active window (hides it when it is HideOnClose).
      /// </summary>
      private class Caption : DockPaneCaptionBase
      {
         private readonly CloseButton closeButton = new CloseButton();

         public Caption(DockPane pane) : base(pane)
         {
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
            // This closes the active window of the pane, which is the one the caption is drawn
            // for. It is not tied to a window picked when the caption was created.
            closeButton.Click += delegate { DockPane.CloseActiveContent(); };
            Controls.Add(closeButton);
         }

         protected override int MeasureHeight()
         {
            // With a 13-pixel font the caption is 19 pixels high.
            return Font.Height + 6;
         }

         protected override void OnLayout(LayoutEventArgs e)
         {
            // The button is a square with a 2-pixel margin. At Height 19 it is 15 by 15 and sits
            // at Width - 17, so it follows resizes through the layout pass.
            int size = Height - 4;
            closeButton.Bounds = new Rectangle(Width - size - 2, 2, size, size);
            base.OnLayout(e);
         }

         protected override void OnRefreshChanges()
         {
            // The button's colour follows the same active and inactive choice as the caption
            // background in OnPaint, so the cross stays readable.
            closeButton.ForeColor = DockPane.IsActivated ? SystemColors.ActiveCaptionText : SystemColors.ControlText;
            closeButton.Invalidate();
            Invalidate();
         }

         protected override void OnPaint(PaintEventArgs e)
         {
            bool active = DockPane.IsActivated;
            e.Graphics.Clear(active ? SystemColors.ActiveCaption : SystemColors.Control);
            // The text box runs from x 4 and ends 2 pixels left of the button. Long captions are
            // cut with an ellipsis there instead of running under the button.
            var text = new Rectangle(4, 0, closeButton.Left - 6, Height);
            TextRenderer.DrawText(e.Graphics, DockPane.CaptionText, Font, text, active ? SystemColors.ActiveCaptionText : SystemColors.ControlText,
               TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine);
            base.OnPaint(e);
         }
      }

      private class CloseButton : InertButtonBase
      {
         /// <summary>
         /// The 9 by 9 cross is drawn once per button and then handed out as its image.
         /// </summary>
         private readonly Bitmap image = new Bitmap(9, 9);

         public CloseButton()
         {
            using (Graphics g = Graphics.FromImage(image))
            using (Pen pen = new Pen(Color.Black, 2))
            {
               g.DrawLine(pen, 1, 1, 8, 8);
               g.DrawLine(pen, 8, 1, 1, 8);
            }
         }

         public override Bitmap Image { get { return image; } }
         public override Bitmap HoverImage { get { return null; } }
         public override Bitmap PressImage { get { return null; } }
      }

      /// <summary>
      /// The tabs of a pane that holds several windows, one per window and of equal width; a click
      /// on a tab makes its window the active one (DockPaneStripBase).
      /// </summary>
      private class Strip : DockPaneStripBase
      {
         public Strip(DockPane pane) : base(pane)
         {
            // With UserPaint and AllPaintingInWmPaint, OnPaint draws the whole strip, including
            // its background.
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
         }

         protected override int MeasureHeight()
         {
            return Font.Height + 8;
         }

         /// <summary>
         /// Every tab gets an equal share of the width, so all tabs are always within the strip and
         /// there is nothing to scroll.
         /// </summary>
         protected override void EnsureTabVisible(IDockContent content)
         {
         }

         private Rectangle TabRectangle(int index)
         {
            // Integer division leaves the remainder unused at the right. For example, a Width of
            // 304 with 3 tabs gives tabs 100 pixels wide at x 2, 102 and 202.
            int width = (Width - 4) / Tabs.Count;
            return new Rectangle(2 + index * width, 0, width, Height - 2);
         }

         protected override Rectangle GetTabBounds(Tab tab)
         {
            return TabRectangle(Tabs.IndexOf(tab));
         }

         /// <summary>
         /// The result is the index of the tab that contains the point, or -1 when the point falls
         /// on no tab.
         /// </summary>
         protected override int HitTest(Point point)
         {
            for (int i = 0; i < Tabs.Count; i++)
               if (TabRectangle(i).Contains(point))
                  return i;
            return -1;
         }

         public override GraphicsPath GetOutline(int index)
         {
            var path = new GraphicsPath();
            // The outline is given in screen coordinates, converted from the strip's client
            // rectangle.
            path.AddRectangle(RectangleToScreen(TabRectangle(index)));
            return path;
         }

         protected override void OnRefreshChanges()
         {
            Invalidate();
         }

         protected override void OnPaint(PaintEventArgs e)
         {
            e.Graphics.Clear(SystemColors.Control);
            for (int i = 0; i < Tabs.Count; i++)
            {
               IDockContent content = Tabs[i].Content;
               Rectangle tab = TabRectangle(i);
               if (content == DockPane.ActiveContent)
               {
                  e.Graphics.FillRectangle(SystemBrushes.Window, tab);
                  // The border starts at y - 1, above the visible area, so the active tab's top
                  // edge is left open. The width is reduced by 1 so the right edge stays inside
                  // the tab.
                  e.Graphics.DrawRectangle(SystemPens.ControlDark, tab.X, tab.Y - 1, tab.Width - 1, tab.Height);
               }
               // Clipping to the tab keeps a long title from spilling into the next tab.
               e.Graphics.SetClip(tab);
               TextRenderer.DrawText(e.Graphics, content.DockHandler.TabText, Font, tab, SystemColors.ControlText,
                  TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine);
               e.Graphics.ResetClip();
            }
            base.OnPaint(e);
         }
      }
   }
}
