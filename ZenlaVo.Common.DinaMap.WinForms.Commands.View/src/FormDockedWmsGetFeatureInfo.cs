/*
 * Displays the result of a WMS feature-info request. The title label lists the queried layer names
 * and the embedded web browser renders the returned content, or a fallback message when the
 * content is null. The form is then shown through BeginInvoke on its own UI thread.
 */
namespace ZenlaVo.Common.DinaMap.WinForms.Commands.View
{
    using System.Collections.Generic;
    using System.Windows.Forms;

    using ZenlaVo.Common.Types.Providers;
    using ZenlaVo.Common.WinControls;

    using TypesHelpers = ZenlaVo.Common.Types.Helpers;

    public partial class FormDockedWmsGetFeatureInfo : DockedForm, IWmsFeatureInfoShower
    {
        private static string MSG_Layer = "Capa {0}";
        private static string MSG_NO_CONTENT = "El servidor no ha devuelto información.";

        private const string LAYER_SEPARATOR = ", ";
        private const string DOCUMENTTEXT_PROPERTY = "DocumentText";

        static FormDockedWmsGetFeatureInfo()
        {
            TypesHelpers.TranslateMessages<FormDockedWmsGetFeatureInfo>();
        }

        public FormDockedWmsGetFeatureInfo()
        {
            this.InitializeComponent();
            TypesHelpers.Translate(this);
        }

        public void ShowFeatureInfo(List<string> layerNames, IWmsFeatureInfo featureInfo)
        {
            // Layer names are joined with ", ", so ["a","b"] gives "Capa a, b" with the
            // untranslated format.
            Util.SetText(this.labelTitle, string.Format(MSG_Layer, string.Join(LAYER_SEPARATOR, layerNames)));
            string content = featureInfo.Content ?? MSG_NO_CONTENT;
            Util.SetControlProperty(this.webBrowser, DOCUMENTTEXT_PROPERTY, content);
            this.BeginInvoke((MethodInvoker)this.Show);
        }
    }
}
