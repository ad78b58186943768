namespace ZenlaVo.Common.DinaMap.WinForms.CommandSupport
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Windows.Forms;
  using Interfaces;
  using ZenlaVo.Common.Types.Geometry;
  using ZenlaVo.Common.Types.Interfaces;

  /// <summary>
  /// Herramientas que implementan captura de puntos deben derivar de esta,
  /// incluyendo a aquellas que hereden de CommandPointableUI.
  /// </summary>
  public abstract class CommandPointable : CommandUI
  {
    private IPointProvidersService pointProvidersService;

    //Estático, siempre que #providers o texto sea igual, el mismo menú
    private static ContextMenuStrip menu;

    protected CommandPointable(IFramework framework) :
      base(framework)
    {
    }

    /// <summary>
    /// Inyección del servicio de proveedores de puntos
    /// </summary>
    public IPointProvidersService PointProvidersService
    {
      get { return this.pointProvidersService; }
      set { this.SetPointProvidersHelper(value); }
    }

    /// <summary>
    /// Subscription is paired with activation here and with resume below; interrupt and deactivate
    /// undo it, so the listening follows the tool's lifetime.
    /// </summary>
    public override void OnActivated()
    {
      base.OnActivated();
      this.SubscribePointProviders();
    }

    public override void OnInterrupted()
    {
      base.OnInterrupted();
      this.UnsubscribePointProviders();
    }

    public override void OnResumed()
    {
      base.OnResumed();
      this.SubscribePointProviders();
    }

    public override void OnDeactivated()
    {
      base.OnDeactivated();
      this.UnsubscribePointProviders();
    }

    public override void OnMouseUp(MouseEventArgs e)
    {
      base.OnMouseUp(e);
      
      //Lógica para mostrar en magnetos de puntos de modificación
      if (e.Button != MouseButtons.Right)
        return;

      // A right click with exactly one provider activates it directly, with several it shows the
      // shared menu, and with none it does nothing.
      var providers = this.PointProvidersService.PointProviders;
      var total = providers.Count();
      if (total == 1)
      { providers[0].ActivateProvider(); }
      else if (total > 1)
        menu.Show(Control.MousePosition);
    }

    #region Métodos estáticos

    #pragma warning disable 612,618 // disable "is obsolete" warnings
    /// <summary>
    /// The menu is static and is built only once, from the first service assigned. Later
    /// assignments change the service but never rebuild the menu. While the menu is still null, a
    /// null value throws on PointProviders.
    /// </summary>
    private void SetPointProvidersHelper(IPointProvidersService value)
    {
      this.pointProvidersService = value;
      if (menu != null)
        return;

      SetupProvidersMenu(this.PointProvidersService.PointProviders);
    }
    #pragma warning restore 612,618
    
    /// <summary>
    /// Suscribe esta comando como listener de los eventos de los proveedores
    /// de puntos de modificación
    /// </summary>
    protected virtual void SubscribePointProviders()
    { }

    protected virtual void UnsubscribePointProviders()
    { }

    private static void SetupProvidersMenu(
        IEnumerable<IPointProvider> pointProviders)
    {
      menu = new ContextMenuStrip();
      // Only Browsable providers get a menu item. Each item carries its provider in Tag for
      // ProviderClick.
      IEnumerable<ToolStripMenuItem> items =
        from p in pointProviders
        where p.Browsable
        select new ToolStripMenuItem(p.ProviderName, null, ProviderClick)
        { Tag = p };

      menu.Items.AddRange(items.ToArray());
    }

    private static void ProviderClick(object sender, EventArgs e)
    {
      var tsi = sender as ToolStripMenuItem;

      // Senders that are not menu items carrying a provider are ignored.
      if (tsi == null || !(tsi.Tag is IPointProvider))
        return;

      ((IPointProvider)tsi.Tag).ActivateProvider();
    }
    #endregion


    /// <summary>
    /// Reprojects the captured point in place into the viewer's SRID when they differ; a point
    /// already in the viewer's SRID is left untouched. Overrides should call this before using the
    /// coordinates.
    /// </summary>
    protected virtual void NewVectorPoint(IPointProvider pointProvider, DoublePoint point)
    {
      if (point.SRID != this.Trf.SRID)
      {
        var proj = this.Framework.GeoTrfFactory.CreateProjector(
                    point.SRID, this.Trf.SRID, Mallas.Carta);
        point.ChangeSRID(proj);
      }
    }
  }
}
