/*
 * Asks the user which of a set of layer names to add, using a checked-list dialog in which every
 * name is sorted and pre-checked. SelectLayers returns the checked names, or an empty array on
 * cancel. SelectLayersAsync calls it synchronously and passes the result, with the caller's
 * userData, to the callback.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.WinControls;

namespace ZenlaVo.Common.DinaMap.WinForms.Components
{
	// ReSharper disable once InconsistentNaming
    public class SelectProviderLayers : ISelectProviderLayers
    {
        static SelectProviderLayers()
        {
            Helpers.TranslateMessages<SelectProviderLayers>();
        }

        private static string MSG_SelectLayers = "Seleccione las capas que desea añadir";

        public string[] SelectLayers(string[] layers)
        {
            var result = new List<string>();

            using (var form = new FormSelectCheckedString())
            {
                form.Label = MSG_SelectLayers;

                // Sorting uses the default string comparer, so the dialog order can differ from
                // the order in which the layers arrived.
                string[] orderedLayers = layers.OrderBy(l => l).ToArray();
                form.SetList(orderedLayers);
                form.CheckAllItems(true);

                DialogResult dialogResult = form.ShowDialog();
                Application.DoEvents();
                if (dialogResult == DialogResult.OK)
                    result.AddRange(from object item in form.CheckedItems select (string)item);
            }

            return result.ToArray();
        }

        public void SelectLayersAsync(string[] layers, object userData, System.Action<string[], object> callback)
        {
            callback(SelectLayers(layers), userData);
        }
    }
}
