using System;
using ZenlaVo.Common.WinControls;


namespace ZenlaVo.Common.DinaMap.WinForms.Legend.Leyenda
{
    /// <summary>
    /// Dockable host for ControlLayerConfigurator. Closing it only hides it (HideOnClose), so the
    /// control and its presenter survive being closed. Its constructor, tree refresh and designer
    /// code are in FormDockedLayerConfigurator.cs.
    /// </summary>
    public partial class FormDockedLayerConfigurator : DockedForm, ILayerConfigurator
    {
        #region ILayerConfigurator Members

        /// <summary>
        /// Explicit implementations that map the interface onto the form's own members.
        /// </summary>
        bool ILayerConfigurator.Visible
        {
            get { return this.Visible; }
        }

        event EventHandler ILayerConfigurator.VisibleChanged
        {
            add { this.VisibleChanged += value; }
            remove { this.VisibleChanged -= value; }
        }

        void ILayerConfigurator.Show()
        {
            base.Show();
        }

        #endregion ILayerConfigurator Members
    }
}
