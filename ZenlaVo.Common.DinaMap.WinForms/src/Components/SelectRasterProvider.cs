/*
 * Lists the registered raster providers in a selection dialog and returns the one the user picks,
 * or null on cancel. Providers come from the dependency resolver, are filtered by their info and
 * sorted by DisplayName. The dialog shows DisplayName, and the selected value is cast to
 * IRasterProvider.
 */
using System.Linq;
using System.Windows.Forms;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types.Providers;

using ZenlaVo.Common.WinControls;

namespace ZenlaVo.Common.DinaMap.WinForms.Components
{
    public class SelectRasterProvider : ISelectRasterProvider
	{
        private static string MSG_OpenRasterLayer = "Abrir capa ráster";
        private static string MSG_SelectRasterProvider = "Seleccione el tipo de proveedor ráster";

        private readonly IDependencyResolver resolver;
        private readonly IApp app;

        public SelectRasterProvider(IDependencyResolver resolver, IApp app)
        {
			this.resolver = resolver;
			this.app = app;
        }

		public IRasterProvider SelectProvider()
		{
			// Seleccionamos un proveedor ráster
			IRasterProvider[] rasterProviders = resolver.ResolveAll<IRasterProvider>().Where(provider =>
                {
                    RasterProviderInfo info = provider.GetProviderInfo();
				    // A provider that returns no info is still listed; one with info appears only
				    // when InteractiveUsage is true.
				    return info == null || info.InteractiveUsage;
			    }).OrderBy(provider => provider.DisplayName).ToArray();

			using (var form = new FormSelectString())
			{
				form.Text = MSG_OpenRasterLayer;
				form.Label = MSG_SelectRasterProvider;
				form.DisplayMember = "DisplayName";
				form.ValueMember = "Type";
				// The as-cast yields null when the application icon is not a System.Drawing.Icon.
				form.Icon = app.Icon as System.Drawing.Icon;
				form.SetList(rasterProviders);

				DialogResult result = form.ShowDialog();
				Application.DoEvents();
				if (result == DialogResult.OK)
				{
					return (IRasterProvider)form.SelectedValue;
				}
			}
			
			return null;
		}
    }
}
