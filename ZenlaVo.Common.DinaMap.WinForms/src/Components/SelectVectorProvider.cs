/*
 * Lets the user choose one registered vector provider in a dialog and returns it, or null if the
 * dialog is cancelled. The public SelectProvider gathers providers from the dependency resolver
 * and keeps those with no info or marked for interactive use. It sorts them by DisplayName and
 * passes the list with a title to the private overload, which builds and shows the
 * FormSelectString dialog. The static constructor hands the class to Helpers.TranslateMessages
 * before the message fields are read.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types.Providers;

using ZenlaVo.Common.WinControls;

namespace ZenlaVo.Common.DinaMap.WinForms.Components
{
	// ReSharper disable once InconsistentNaming
    public class SelectVectorProvider : ISelectVectorProvider
    {
        static SelectVectorProvider()
        {
            Helpers.TranslateMessages<SelectVectorProvider>();
        }

        private static string MSG_OpenVectorLayers = "Abrir capas vectoriales";
        private static string MSG_SelectVectorProvider = "Seleccione el proveedor vectorial";

        private readonly IDependencyResolver resolver;
        private readonly IApp app;

        public SelectVectorProvider(IDependencyResolver resolver, IApp app)
        {
            this.resolver = resolver;
            this.app = app;
        }

        public IVectorProvider SelectProvider()
        {
            var legacyProviders =
                resolver.ResolveAll<IVectorProvider>()
                    .Where(provider =>
                    {
                        VectorProviderInfo info = provider.GetProviderInfo();
                        // A null info counts as usable, so providers that describe nothing about
                        // themselves are still offered.
                        return info == null || info.InteractiveUsage;
                    })
                    .OrderBy(provider => provider.DisplayName)
                    .ToList();

            return SelectProvider(MSG_OpenVectorLayers, legacyProviders);
        }

        /// <summary>
        /// Takes a non-generic IList so any provider list can be shown. The selected value goes
        /// through an explicit cast, so a value that is not an IVectorProvider throws instead of
        /// returning null.
        /// </summary>
        private IVectorProvider SelectProvider(string title, IList list)
        {
            using (var form = new FormSelectString())
            {
                form.Text = title;
                form.Label = MSG_SelectVectorProvider;
                form.DisplayMember = "DisplayName";
                form.ValueMember = "Type";
                form.Icon = app.Icon as System.Drawing.Icon;
                form.SetList(list);

                DialogResult result = form.ShowDialog();
                Application.DoEvents();
                if (result == DialogResult.OK)
                {
                    IVectorProvider provider = (IVectorProvider)form.SelectedValue;

                    return provider;
                }
            }

            return null;
        }
    }
}
