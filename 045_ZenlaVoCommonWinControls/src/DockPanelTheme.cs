using WeifenLuo.WinFormsUI.Docking;

namespace ZenlaVo.Common.WinControls
{
   /// <summary>
   /// Dock theme for DockPanel.Theme: DockPanelSuite refuses to show contents in a panel that keeps
   /// its internal default theme, so this theme takes over the default theme's factories.
   /// </summary>
   public class DockPanelTheme : ThemeBase
   {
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
            Extender.DockPaneCaptionFactory = source.DockPaneCaptionFactory;
            Extender.DockPaneStripFactory = source.DockPaneStripFactory;
            Extender.DockIndicatorFactory = source.DockIndicatorFactory;
            Extender.DockOutlineFactory = source.DockOutlineFactory;
            Extender.PaneIndicatorFactory = source.PaneIndicatorFactory;
            Extender.PanelIndicatorFactory = source.PanelIndicatorFactory;
         }
      }
   }
}
