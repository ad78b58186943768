/*
 * Represents a vector layer placed in a visualization. Its display values live in
 * VisualVectorLayerSettings, and name, visibility, ranges, useful range and opacity forward to
 * them. When built from a layer, it applies guide-layer settings if the layer is the document's
 * guide layer and shows symbols for point geometries. When built from saved settings, it looks the
 * layer up and may relink it to a dated layer. Both constructors end in GetMinMaxAreas, and a
 * missing layer leaves the element disabled.
 */
using System;
using System.Linq;
using ZenlaVo.Common.DinaMap.DocumentModel.Settings;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Providers;
using Helpers = ZenlaVo.Common.Types.Helpers;

namespace ZenlaVo.Common.DinaMap.DocumentModel
{
    public class VisualVectorLayer : VisualElement
    {
        public static string MSG_LayerNotLoaded = "Capa no cargada";
        public static string MSG_InvalidDate = "Fecha incorrecta";
        public static string MSG_LayerNotFound = "No se ha encontrado la capa vectorial";
        private bool enabled;

        /// <summary>
        /// Runs once before the type is first used, so Helpers.TranslateMessages is applied before
        /// any message field is read.
        /// </summary>
        static VisualVectorLayer()
        {
            Helpers.TranslateMessages<VisualVectorLayer>();
        }

        public VisualVectorLayer(Visualization visualization, VectorLayer layer)
            : base(visualization)
        {
            Layer = layer;
            enabled = layer != null;
            Settings = new VisualVectorLayerSettings(this);

            //default guide layer settings
            if (layer == Visualization.Document.GuideLayer)
                Visualization.SetSettingsFromGuideLayer(this);

            // Point and MultiPoint layers get visible symbols. This step comes after the
            // guide-layer step, so it applies in either case.
            if (layer != null && layer.Metadata != null)
            {
                if (layer.Metadata.EntityType == GeometryType.Point || layer.Metadata.EntityType == GeometryType.MultiPoint)
                    this.Settings.SymbolSettings.Visible = true;
            }

            // Runs last, so metadata defaults fill the ranges only if both are still 0 after the
            // steps above.
            GetMinMaxAreas();
        }

        public VisualVectorLayer(Visualization visualization, VisualVectorLayerSettings settings)
            : base(visualization)
        {
            Layer = visualization.Document.SearchVectorLayer(settings.ProviderID, settings.LayerName);
            if (Layer == null)
            {
                enabled = false;
                ExceptionHandler.LogException(new Exception(MSG_LayerNotFound + " " + settings.LayerName + ", ProviderID " + settings.ProviderID));
            }
            else
            {
                enabled = true;
                string date = settings.Date;
                // An empty date keeps the layer as found. A date that DateTime.TryParse accepts in
                // the current culture replaces Layer with the layer that AddLinkToLayer returns. A
                // date it rejects is logged, and the layer stays enabled and undated.
                if (!string.IsNullOrEmpty(date))
                {
                    DateTime dt;
                    if (!DateTime.TryParse(date, out dt))
                    {
                        ExceptionHandler.LogException(new Exception(MSG_InvalidDate + " " + date));
                    }
                    else
                    {
                        Layer = visualization.Document.AddLinkToLayer(Layer, dt);
                    }
                }
            }
            // Settings is created only here, so the properties that forward to it cannot be used
            // before this line.
            Settings = new VisualVectorLayerSettings(this, settings);

            GetMinMaxAreas();
        }
        
        /// <summary>
        /// Fills the ranges from metadata only when MinRange and MaxRange are both 0, and copies
        /// each default only if it is positive. For example, DefaultMinRange 50 with
        /// DefaultMaxRange 0 gives MinRange 50 and leaves MaxRange 0, meaning no upper limit. A
        /// saved MinRange of 10 blocks both defaults.
        /// </summary>
        private void GetMinMaxAreas()
        {
            if (Layer != null && this.Settings.MinRange == 0.0 && this.Settings.MaxRange == 0.0)
            {
                LayerMetadata layerMetadata = this.Layer.Metadata;
                if (layerMetadata != null)
                {
                    if (layerMetadata.DefaultMinRange > 0.0)
                        this.Settings.MinRange = layerMetadata.DefaultMinRange;
                    if (layerMetadata.DefaultMaxRange > 0.0)
                        this.Settings.MaxRange = layerMetadata.DefaultMaxRange;
                }
            }
        }

        public VectorLayer Layer { get; private set; }

        public VisualVectorLayerSettings Settings { get; private set; }
        
        public string LayerName
        {
            get { return Settings.LayerName; }
            internal set { Settings.LayerName = value; }
        }

        /// <summary>
        /// The getter always returns NodeVectorLayer, and the setter discards any assignment.
        /// </summary>
        public override int ElementType { get { return VisualElement.NodeVectorLayer; } set { } }

        public override string Name
        {
            get { return Settings.Name; }
            set { Settings.Name = value; }
        }

        public override bool Visible
        {
            get { return Settings.Visible; }
            set { Settings.Visible = value; }
        }

        public override double MinRange
        {
            get { return Settings.MinRange; }
            set { Settings.MinRange = value; }
        }

        public override double MaxRange
        {
            get { return Settings.MaxRange; }
            set { Settings.MaxRange = value; }
        }

        public int UsefulRange
        {
            get { return Settings.UsefulRange; }
            set { Settings.UsefulRange = value; }
        }

        public DateTime? MinDate { get; set; }
        public DateTime? MaxDate { get; set; }

        public override int Opacity
        {
            get { return Settings.Opacity; }
            set { Settings.Opacity = value; }
        }

        private LoadState state = LoadState.Completed;

        public LoadState State
        {
            get { return state; }
            set
            {
                // Repeated assignments of the same state are ignored, so listeners hear only
                // changes.
                if (state == value) return;
                state = value;
                Visualization.NotifyLayerStateChanged(this);
            }
        }

        /// <summary>
        /// A plain property: unlike the raster layer's, setting it does not notify the
        /// visualization.
        /// </summary>
        public double ProgressPercent { get; set; }

        public object UserData { get; set; }

        public override bool Enabled
        {
            get { return enabled; }
            set
            {
                // Enabling without a layer retries SearchVectorLayer with Settings.ProviderID and
                // Name. If it fails, value becomes false and a log entry is written, and with no
                // change there is no notification.
                if (value && Layer == null)
                {
                    Layer = Visualization.Document.SearchVectorLayer(Settings.ProviderID, Name);
                    value = Layer != null;
                    if (Layer == null)
                    {
                        ExceptionHandler.LogException(new Exception(MSG_LayerNotFound + " " + Name + ", ProviderID " + Settings.ProviderID));
                    }
                }

                if (enabled != value)
                {
                    enabled = value;
                    Visualization.NotifyLayerEnabledChanged(this);
                }
            }
        }

        public string Date
        {
            get { return Settings.Date; }
        }

        /// <summary>
        /// The clone goes through the first constructor with the current Layer, so the guide-layer,
        /// point-symbol and metadata defaults are applied again. Only Visible, Enabled and Parent
        /// come from this element.
        /// </summary>
        public override VisualElement Clone()
        {
            return new VisualVectorLayer(Visualization, Layer)
            {
                Visible = Visible,
                Enabled = Enabled,
                Parent = Parent,
            };
        }

        public override string ToString()
        {
            if (Layer != null) return Layer.ToString();
            return MSG_LayerNotLoaded + " " + Name;
        }

        internal void RemoveVectorLayer()
        {
            var document = Visualization.Document;
            // The layer is removed from the document only when no visualization, including this
            // one, still finds it.
            if (!document.Visualizations.Any(visualization => visualization.SearchVectorLayer(Layer) != null))
            {
                document.RemoveVectorLayer(Layer);
            }
        }

        public bool IsVisibleInExtension()
        {
            if (!Visible || !Enabled) return false;
            double visualizationArea = Visualization.Trf.AreaVisible;
            //Viewer may not be visible
            if (visualizationArea == 0) return false;

            visualizationArea /= 10000; //To transform to Has

            // A range of 0 means no limit on that side. For example, AreaVisible 2,000,000 becomes
            // 200, so MinRange 250 returns false, while MinRange 100 with MaxRange 0 returns true.
            if (Settings.MinRange > 0 && visualizationArea < Settings.MinRange) return false;
            if (Settings.MaxRange > 0 && visualizationArea > Settings.MaxRange) return false;
            return true;
        }
    }
}
