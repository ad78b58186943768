/*
 * A map command that, on a left click in the view, asks the WMS server behind the selected raster
 * layer for feature information at the clicked pixel and shows the reply in a browser window.
 * OnMouseUp builds the request arguments and hands GetFeatureInfo to the injected async caller.
 * The caller's finished event then returns control to AsyncMethodFinished. The Asking flag and the
 * stored layer names are shared across that round trip. Visualization events call SetEnabled to
 * recompute whether the command may be used.
 */
namespace ZenlaVo.Common.DinaMap.WinForms.Commands.View
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;

    using ZenlaVo.Common.DinaMap.CommandSupport;
    using ZenlaVo.Common.DinaMap.DocumentModel;
    using ZenlaVo.Common.DinaMap.DocumentModel.EventArguments;
    using ZenlaVo.Common.DinaMap.Interfaces;
    using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;
    using ZenlaVo.Common.DinaMap.WinForms.CommandSupport;
    using ZenlaVo.Common.Types;
    using ZenlaVo.Common.Types.Geometry;
    using ZenlaVo.Common.Types.Interfaces;
    using ZenlaVo.Common.Types.Providers;
    using ZenlaVo.Common.Types.Providers.Wms;

    using TypesHelpers = ZenlaVo.Common.Types.Helpers;

    public class CommandWmsGetFeatureInfo : CommandUI
    {
        private static string MSG_DESCRIPTION = "Información de características vía WMS";
        private static string MSG_Asking = "Pidiendo información WMS...";
        private static string MSG_NO_CONTENT = "El servidor WMS no ha devuelto información para la capa consultada.";

        /// <summary>
        /// Runs once, before any instance is built, so the message fields go through
        /// TranslateMessages before the constructor reads MSG_DESCRIPTION.
        /// </summary>
        static CommandWmsGetFeatureInfo()
        {
            TypesHelpers.TranslateMessages<CommandWmsGetFeatureInfo>();
        }

        public CommandWmsGetFeatureInfo(IFramework framework, IAsyncCaller<IWmsFeatureInfo, WmsGetFeatureInfoArgs> asyncCaller) : base(framework)
        {
            this.CommandType = CommandType.Dialog;
            this.Description = MSG_DESCRIPTION;
            // Starts disabled; only SetEnabled turns it on, once a visible, queryable raster layer
            // is selected.
            this.Enabled = false;

            this.AsyncCaller = asyncCaller;
            // Subscribed once here, so every call finished by this caller ends in
            // AsyncMethodFinished.
            this.AsyncCaller.AsyncMethodFinished += this.AsyncMethodFinished;

            this.WmsFeatureInfoShower = GetWmsFeatureInfoBrowser();
        }

        private IAsyncCaller<IWmsFeatureInfo, WmsGetFeatureInfoArgs> AsyncCaller { get; set; }

        /// <summary>
        /// Set by a click and cleared by TerminateCommand; while true, SetEnabled keeps the command
        /// disabled.
        /// </summary>
        private bool Asking { get; set; }

        /// <summary>
        /// Kept between the click and the reply so the result is shown under the same names that
        /// were requested.
        /// </summary>
        private List<string> LayerNames { get; set; }

        private IWmsFeatureInfoShower WmsFeatureInfoShower { get; set; }

        public override void OnMouseUp(MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left) return;
            this.Asking = true;

            RasterLayer rasterLayer = this.Document.SelectedRasterLayer;
            // Only the selected raster layer is queried, so this list holds a single name.
            this.LayerNames = GetRasterNames(new List<ILayer> { rasterLayer });
            var args = new WmsGetFeatureInfoArgs
                       {
                           View = this.Document.SelectedVisualization,
                           RasterLayer = rasterLayer,
                           LayerNames = this.LayerNames,
                           X = e.X,
                           Y = e.Y
                       };

            // GetFeatureInfo runs through the async caller; its return value comes back as the
            // caller's Result.
            this.AsyncCaller.Call(this.GetFeatureInfo, args);
        }

        public override void OnSelectedVisualizationChanged()
        {
            this.SetEnabled(this.Document.SelectedVisualization);
        }

        public override void OnVisualizationLayerVisibleChanged(VisualElementEventArgs e)
        {
            this.SetEnabled(e.VisualElement.Visualization);
        }

        public override void OnVisualizationSelectedElementChanged(Visualization view)
        {
            this.SetEnabled(view);
        }

        /// <summary>
        /// Returns null when the request throws, which AsyncMethodFinished then reports as no
        /// content.
        /// </summary>
        private IWmsFeatureInfo GetFeatureInfo(WmsGetFeatureInfoArgs args)
        {
            using (this.Framework.Notification.Begin(MSG_Asking))
            {
                IWmsFeatureInfo result = null;

                try
                {
                    var provider = args.RasterLayer.Provider as IWmsProvider;
                    // The current map extent, its SRID and the viewer size in pixels let the
                    // server turn the pixel X, Y into a map position.
                    BoxEntity box = args.View.Trf.VectorBox;
                    int srid = box.SRID;
                    int width = args.View.Trf.ViewerBox.Width;
                    int height = args.View.Trf.ViewerBox.Height;
                    result = provider.GetFeatureInfo(args.LayerNames, args.X, args.Y, box, srid, width, height);
                }
                catch (Exception ex)
                {
                    ExceptionHandler.LogException(ex);
                    this.TerminateCommand();
                }

                return result;
            }
        }

        private void TerminateCommand()
        {
            this.Asking = false;
            this.Terminate();
        }

        private void AsyncMethodFinished(object sender, EventArgs e)
        {
            // Clears Asking before the result is checked, so the command can be enabled again even
            // when nothing came back.
            this.TerminateCommand();

            var caller = (IAsyncCaller<IWmsFeatureInfo, WmsGetFeatureInfoArgs>)sender;
            IWmsFeatureInfo features = caller.Result;
            if (features == null)
            {
                this.Framework.StatusMessage.SendMessage(MSG_NO_CONTENT);
                this.Framework.Logger.Log(LoggerLevel.Warning, MSG_NO_CONTENT);
                return;
            }

            this.WmsFeatureInfoShower.ShowFeatureInfo(this.LayerNames, features);
        }

        private static List<string> GetRasterNames(List<ILayer> rasterLayers)
        {
            // Maps each layer to its LayerName, keeping the input order.
            Converter<ILayer, string> getRastrNames = rasterLayer => rasterLayer.LayerName;
            return rasterLayers.ConvertAll(getRastrNames);
        }

        private static WmsFeatureInfoBrowser GetWmsFeatureInfoBrowser()
        {
            return new WmsFeatureInfoBrowser();
        }

        private void SetEnabled(Visualization view)
        {
            VisualRasterLayer rasterLayer = view == null ? null : view.SelectedVisualElement as VisualRasterLayer;
            // Because && short-circuits, IsVisible rules out a null layer before IsQueryable
            // dereferences rasterLayer.Layer. The command is on only while no request is pending
            // and the event's view is the selected one.
            this.Enabled = !this.Asking && view == this.Document.SelectedVisualization && IsVisible(rasterLayer) && IsQueryable(rasterLayer);
        }

        private static bool IsVisible(VisualRasterLayer rasterLayer)
        {
            return rasterLayer != null && rasterLayer.Layer != null && rasterLayer.Visible;
        }

        private static bool IsQueryable(VisualRasterLayer rasterLayer)
        {
            // An uninitialized or non-WMS provider leaves this false, as does a layer name the
            // provider doesn't list.
            bool queryable = false;
            var wmsProvider = rasterLayer.Layer.Provider as IWmsProvider;
            if (wmsProvider != null && wmsProvider.Initialized)
            {
                WmsLayer wmsLayer = wmsProvider.GetLayerByName(rasterLayer.LayerName);
                queryable = wmsLayer != null && wmsLayer.Queryable;
            }

            return queryable;
        }
    }
}
