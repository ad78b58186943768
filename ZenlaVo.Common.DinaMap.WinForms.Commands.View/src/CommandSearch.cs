/*
 * Wraps a floating docked search form. The constructor builds the form once, against the command's
 * document and the injected services, and each activation shows that same form. Document events
 * about the selected vector layer, the data sources, or a layer's name or metadata make the form
 * re-read its active layer through SetActiveLayer. A data source query change triggers that
 * refresh only when it names the layer of the form's current query. CommandLayer reads and writes
 * a static on the form type, so every command and form share one value.
 */
using System;
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.Data;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.DocumentModel.EventArguments;
using ZenlaVo.Common.DinaMap.WinForms.Viewer;
using ZenlaVo.Common.DinaMap.WinForms;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using Keys = System.Windows.Forms.Keys;
using System.Windows.Forms;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.View
{
	/// <summary>
	/// Command of Search
	/// </summary>
    public class CommandSearch : CommandBase
	{
	    static CommandSearch()
		{
            // A static constructor runs once per type before the first instance is built, so
            // whatever this helper does to the type's statics is done before the constructor reads
            // MSG_PanelCaption.
            Helpers.TranslateMessages<CommandSearch>();
        }

		/// <summary>
		/// The constructor copies this value into the form's Text once, so reassigning it later
		/// does not change a form that already exists.
		/// </summary>
		private static string MSG_PanelCaption = "Búsqueda de entidades geométricas";

		public CommandSearch(ICommandManager commandManager,
                                IDataSourceManager dataSourceManager,
                                INotification notification,
                                IStatusMessage statusMessage, 
                                IGeoTrfFactory geoTrfFactory)
			: base(commandManager)
		{
			EnabledWithVisualization = true;
			// Document comes from the base class and is already set after base(commandManager).
			// The form lives as long as the command and is reused on every activation.
			form = new FormDockedSearch(Document, dataSourceManager, notification, statusMessage, geoTrfFactory)
			       	{
			       		ShowHint = WeifenLuo.WinFormsUI.Docking.DockState.Float,
						Text = MSG_PanelCaption
			       	};
		}

	    private readonly FormDockedSearch form;

        public static VectorLayer CommandLayer
        {
            // This is backed by a static on FormDockedSearch, so a value set here is seen by every
            // search form, not only by this command's.
            get { return FormDockedSearch.CommandLayer; }
            set { FormDockedSearch.CommandLayer = value; }
        }

	    /// <summary>
        ///   Se ejecuta al activar el comando, desde botón o menú
        /// </summary>
        public override void OnActivated()
        {
            base.OnActivated();

            form.Show();
        }

        /// <summary>
        ///   Se ejecuta cuando cambia la capa Vectorial activa de la visualización actual, o la visualización actual
        /// </summary>
        public override void OnSelectedVectorLayerChanged()
        {
            base.OnSelectedVectorLayerChanged();

            form.SetActiveLayer();
        }

        /// <summary>
        ///   Se ejecuta cuando cambian los DataSource de la Visualización actual
        /// </summary>
        public override void OnDataSourcesChanged()
        {
            base.OnDataSourcesChanged();

            form.SetActiveLayer();
        }

        public override void OnVectorLayerNameChanged(VectorLayerEventArgs args)
        {
            base.OnVectorLayerNameChanged(args);

            form.SetActiveLayer();
        }

        public override void OnVectorLayerMetadataChanged(VectorLayerEventArgs e)
        {
            base.OnVectorLayerMetadataChanged(e);

            form.SetActiveLayer();
        }

        public override void OnDataSourceQueryChanged(string layerName)
        {
            base.OnDataSourceQueryChanged(layerName);

            // The comparison ignores case and a null Query skips it. For example, with a query on
            // "Roads", a change reported for "ROADS" refreshes the form, while one for "Rivers"
            // does not.
            if (form.Query != null && String.Compare(form.Query.LayerName, layerName, true) == 0)
                form.SetActiveLayer();
        }
    }
}
