/*
 * Represents a raster layer placed in a visualization. Display values such as name, visibility,
 * ranges and opacity live in a VisualRasterLayerSettings object, and the matching properties read
 * and write it directly. The RasterLayer is found in the document by provider ID and name and may
 * be missing. In that case the element is disabled and the miss is logged, and enabling the
 * element later retries the lookup. Changes to Enabled, State and ProgressPercent are reported to
 * the owning Visualization.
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
    public class VisualRasterLayer : VisualElement
    {
        public static string MSG_LayerNotLoaded = "Capa no cargada";
        public static string MSG_LayerNotFound = "No se ha encontrado la capa raster";
        private bool enabled;
        private double progressPercent;

        /// <summary>
        /// Runs once before the type is first used, so Helpers.TranslateMessages is applied before
        /// any instance uses the message fields.
        /// </summary>
        static VisualRasterLayer()
        {
            Helpers.TranslateMessages<VisualRasterLayer>();
        }

        public VisualRasterLayer(Visualization visualization, RasterLayer layer)
            : base(visualization)
        {
            ElementType = VisualElement.NodeRasterLayer;
            Layer = layer;
            enabled = Layer != null;
            // Settings is created last and is null until this line, so Name, Visible and the other
            // properties that forward to it cannot be used earlier in the constructor.
            Settings = new VisualRasterLayerSettings(this);
        }

        public VisualRasterLayer(Visualization visualization, VisualRasterLayerSettings settings)
            : base(visualization)
        {
            // A missing layer does not stop construction: the miss is logged and the element stays
            // disabled.
            Layer = visualization.Document.SearchRasterLayer(settings.ProviderID, settings.LayerName);
            ElementType = VisualElement.NodeRasterLayer;
            if (Layer == null)
            {
                ExceptionHandler.LogException(new Exception(MSG_LayerNotFound + " " + settings.LayerName + ", ProviderID " + settings.ProviderID));
            }
            enabled = Layer != null;
            Settings = new VisualRasterLayerSettings(this, settings);
        }

        public RasterLayer Layer { get; private set; }

        public VisualRasterLayerSettings Settings { get; private set; }

        public string LayerName { get { return Settings.LayerName; } }

        public sealed override int ElementType { get; set; }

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

        public DateTime? MinDate { get; set; }
        public DateTime? MaxDate { get; set; }

        public double ProgressPercent
        {
            get { return progressPercent; }
            set
            {
                progressPercent = value;
                // Notifies on every assignment, even when the value is unchanged, whereas State
                // notifies only on change.
                Visualization.NotifyLayerProgressPercentChanged(this);
            }
        }

        public override bool Enabled
        {
            get { return enabled; }
            set
            {
                // Enabling without a layer retries the lookup with Settings.ProviderID and Name,
                // and forces value to false if the lookup still fails. For example, a disabled
                // element with no layer that is set to true and fails the lookup writes a log
                // entry and sends no notification.
                if (value && Layer == null)
                {
                    Layer = Visualization.Document.SearchRasterLayer(Settings.ProviderID, Name);
                    value = Layer != null;
                    if (Layer == null)
                    {
                        ExceptionHandler.LogException(new Exception(MSG_LayerNotFound + " " + Name + ", ProviderID " + Settings.ProviderID));    
                    }
                }

                // Only a real change is stored and reported to the visualization.
                if (enabled != value)
                {
                    enabled = value;
                    Visualization.NotifyLayerEnabledChanged(this);
                }
            }
        }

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
                // Repeated assignments of the same state are ignored, so NotifyLayerStateChanged
                // fires only on a change.
                if (state == value) return;
                state = value;
                Visualization.NotifyLayerStateChanged(this);
            }
        }

        /// <summary>
        /// The clone goes through the first constructor with the same Layer and gets new settings.
        /// Only Visible, Enabled and Parent are carried over, so its name, ranges and opacity come
        /// from the new settings.
        /// </summary>
        public override VisualElement Clone()
        {
            return new VisualRasterLayer(Visualization, Layer)
            {
                Visible = Visible, 
                Enabled = Enabled,
                Parent = Parent
            };
        }

        public override string ToString()
        {
            if (Layer != null) return Layer.ToString();
            return MSG_LayerNotLoaded + " " + Name;
        }

        internal void RemoveRasterLayer()
        {
            var document = Visualization.Document;
            // The layer is removed from the document only when no visualization, including this
            // one, still finds it through SearchRasterLayer.
            if (!document.Visualizations.Any(visualization => visualization.SearchRasterLayer(Layer) != null))
            {
                document.RemoveRasterLayer(Layer);
            }
        }

        /// <summary>
        /// Returns whether the layer is enabled, visible and visible according to the current extension.
        /// </summary>
        public bool IsVisibleInExtension()
        {
            if (!Visible || !Enabled) return false;

            double visualizationArea = Visualization.Trf.AreaVisible;
            //Viewer may not be visible
            if (visualizationArea == 0) return false;

            visualizationArea /= 10000; //To transform to Has

            // A range of 0 means no limit on that side. For example, AreaVisible 5,000,000 becomes
            // 500; with MinRange 100 and MaxRange 400 the first test passes and the second returns
            // false.
            if (Settings.MinRange > 0 && visualizationArea < Settings.MinRange) return false;
            if (Settings.MaxRange > 0 && visualizationArea > Settings.MaxRange) return false;
            return true;
        }
    }
}
