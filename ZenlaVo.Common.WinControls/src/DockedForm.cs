using WeifenLuo.WinFormsUI.Docking;

namespace ZenlaVo.Common.WinControls
{
   /// <summary>
   /// Base of the program's dockable windows: a DockPanelSuite DockContent whose layout key
   /// (PersistString) is set by its owner, and which docks into the main window's DockPanel when
   /// shown without a panel of its own.
   /// </summary>
   public class DockedForm : DockContent
   {
      private string persistString;

      /// <summary>
      /// DockPanel of the main window, set by it; Show() docks a form that is in no panel yet there.
      /// </summary>
      public static DockPanel DefaultDockPanel { get; set; }

      /// <summary>
      /// Key under which a saved dock layout stores and finds this window; by default the type name.
      /// </summary>
      public string PersistString
      {
         get { return persistString ?? base.GetPersistString(); }
         set { persistString = value; }
      }

      protected override string GetPersistString()
      {
         return PersistString;
      }

      /// <summary>
      /// Shows the window in its DockPanel, or in DefaultDockPanel at ShowHint when it has none.
      /// </summary>
      public new void Show()
      {
         if (DockPanel == null && DefaultDockPanel != null)
            Show(DefaultDockPanel);
         else
            base.Show();
      }
   }
}
