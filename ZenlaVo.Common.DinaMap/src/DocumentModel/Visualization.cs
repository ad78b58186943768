/*
 * Represents one map view of a Document. It owns two root VisualGroups, one for vector and one for
 * raster layers, keeps a VisualizationSettings object behind its name, date and ranges, and relays
 * element and painter events to the Document. Saving goes through GetSettings, which first has
 * each root rebuild its settings tree. Loading clones the incoming settings and rebuilds both
 * trees while layout is suspended. Added and removed elements that arrive during a suspension are
 * counted, and one layout notification is sent when the outermost suspension ends.
 */
using System;
using System.Collections.Generic;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;
using ZenlaVo.Common.DinaMap.DocumentModel.Settings;

namespace ZenlaVo.Common.DinaMap.DocumentModel
{
    public class Visualization : VisualElement
    {
        public static string MSG_ThereIsNoVectorLayersSection = "No hay sección 'VectorLayers'";
        public static string MSG_ThereIsNoRasterLayersSection = "No hay sección 'RasterLayers'";
        public static string MSG_GroupVectorLayers = "Capas Vectoriales";
        public static string MSG_GroupRasterLayers = "Capas Raster";
        public static string MSG_Tables = "Tablas";
        public static string MSG_View = "Vista";
        
        private readonly IXmlSerializationFactory xmlSerializationFactory;
        private readonly IDependencyResolver resolver;
        private VisualizationSettings settings;

        static Visualization()
        {
            Helpers.TranslateMessages<Visualization>();
        }

		/// <summary>
		/// The base gets null, and the view's link to itself is set last. Document is assigned
		/// before the root groups are built because the group constructors already notify through
		/// their Visualization. The default name is MSG_View followed by a number from
		/// Int32Generator keyed by "Visualization".
		/// </summary>
		public Visualization(Document document, IGeoTrfFactory geoTrfFactory, IXmlSerializationFactory xmlSerializationFactory, IDependencyResolver resolver)
            : base(null)
		{
            this.GeoTrfFactory = geoTrfFactory;
            this.xmlSerializationFactory = xmlSerializationFactory;
            this.resolver = resolver;
            this.Document = document;
            this.VectorLayers = new VisualGroup(this, MSG_GroupVectorLayers, false, false) { ElementType = VisualElement.NodeVectorLayers };
            this.RasterLayers = new VisualGroup(this, MSG_GroupRasterLayers, false, false) { ElementType = VisualElement.NodeRasterLayers };
            var number = Int32Generator.Generate("Visualization");
            this.settings = new VisualizationSettings(this, MSG_View + " " + number);
            document.AssignGroup(this);
			this.Visualization = this;
		}

        /// <summary>
        /// Holds the group currently changing visibility in a batch; while it is set, per-element
        /// visibility notifications are suppressed.
        /// </summary>
        private VisualGroup groupUpdatingVisibility;
        /// <summary>
        /// Nesting depth of SuspendLayerLayout calls. pendingLayerLayouts counts the layout
        /// notifications deferred during that time.
        /// </summary>
        private int suspendedLayerLayout;
        private int pendingLayerLayouts;

        /// <summary>
        /// Applies the stored guide-layer look to the Document's guide layer, when that layer is
        /// present in this view's vector tree.
        /// </summary>
        public void UpdateGuideLayerSettings()
        {
            VisualVectorLayer vlayer = this.SearchVectorLayer(this.Document.GuideLayer);
            if (vlayer != null)
                this.SetSettingsFromGuideLayer(vlayer);
        }

        /// <summary>
        /// Works in both directions: an existing template is copied onto the layer; otherwise the
        /// layer's current settings become the template.
        /// </summary>
        internal void SetSettingsFromGuideLayer(VisualVectorLayer vlayer)
        {
            if (this.settings.GuideLayer != null)
                vlayer.Settings.CopyVisualSettingsFrom(this.settings.GuideLayer);
            else
            {
                this.settings.GuideLayer = new VisualVectorLayerSettings();
                this.settings.GuideLayer.CopyVisualSettingsFrom(vlayer.Settings);
            }
        }

        private VisualElement selectedVisualElement;

        /// <summary>
        /// Returns Name alone, or GroupName:Name when a group name is set; GroupName "A" and Name
        /// "B" give "A:B".
        /// </summary>
        public override string ToString()
        {
            return string.IsNullOrEmpty(this.GroupName) ? this.Name : this.GroupName + ":" + this.Name;
        }

        public override int ElementType
        {
            get { return VisualElement.NodeVisualization; }
            set { }
        }

        public override string Name
        {
            get { return this.settings.Name; }
            set { this.settings.Name = value; }
        }

        public string GroupName
        {
            get { return this.settings.GroupName; }
            set { this.settings.GroupName = value; }
        }

        public VisualizationGroup Group { get; internal set; }

		/// <summary>
		/// Visible, Opacity and Enabled are plain properties, not settings, so GetSettings and Save
		/// do not carry them.
		/// </summary>
		public override bool Visible { get; set; }

		public override int Opacity { get; set; }

		public override bool Enabled { get; set; }

		public string BackColor
		{
			get { return this.settings.BackColor; }
			set { this.settings.BackColor = value; }
		}

		/// <summary>
		/// Creates a new view on the same Document and registers it, then loads the settings
		/// refreshed from this view. assignName is false, so the copy keeps its own generated name.
		/// </summary>
		public override VisualElement Clone()
		{
            Visualization visualization = new Visualization(this.Document, this.GeoTrfFactory, this.xmlSerializationFactory, this.resolver);
            this.Document.AddVisualization(visualization);
			visualization.LoadSettings(this.GetSettings(), false);
			return visualization;
		}

		public DateTime Date
		{
			get { return this.settings.Date; }
			set { this.settings.Date = value; }
		}

		public override double MinRange
		{
			get { return this.settings.MinRange; }
			set { this.settings.MinRange = value; }
		}

		public override double MaxRange
		{
			get { return this.settings.MaxRange; }
			set { this.settings.MaxRange = value; }
		}

		public int MaxSearchRange
		{
			get { return this.settings.MaxSearchRange; }
			set { this.settings.MaxSearchRange = value; }
		}

        public VisualizationLayoutSettings ViewerLayout { get; set; }
        public Document Document { get; private set; }
        public VisualGroup VectorLayers { get; private set; }
        public VisualGroup RasterLayers { get; private set; }
        public IGeoTrfFactory GeoTrfFactory { get; private set; }

        /// <summary>
        /// Notifies the Document only when the selection actually changes.
        /// </summary>
        public VisualElement SelectedVisualElement
        {
            get { return this.selectedVisualElement; }
            set
            {
                if (this.selectedVisualElement == value) return;
                this.selectedVisualElement = value;
                this.Document.NotifyVisualizationSelectedElementChanged(this);
            }
        }

        public IViewerTransformation Trf { get; set; }

        private ILayerPainter painter;

        /// <summary>
        /// Swapping painters moves the BeginPaint and EndPaint handlers to the new painter.
        /// Assigning the same painter returns early, so handlers are never attached twice.
        /// </summary>
        public ILayerPainter Painter
        {
            get { return this.painter; }
            set
            {
                if (this.painter == value) return;
                DetachPainter();
                this.painter = value;
                AttachPainter();
            }
        }

		private void AttachPainter()
		{
			if (this.painter != null)
			{
				this.painter.BeginPaint += painter_BeginPaint;
				this.painter.EndPaint += painter_EndPaint;
			}
		}

		private void DetachPainter()
		{
			if (this.painter != null)
			{
				this.painter.BeginPaint -= painter_BeginPaint;
				this.painter.EndPaint -= painter_EndPaint;
			}
		}

        private void painter_BeginPaint(object sender, LayerPainterEventArgs e)
        {
            this.Document.NotifyVisualizationBeginPaint(e);
        }

        private void painter_EndPaint(object sender, LayerPainterEventArgs e)
        {
            this.Document.NotifyVisualizationEndPaint(e);
        }

        /// <summary>
        /// Counts only the direct children of the two roots, so a view holding only empty subgroups
        /// is not empty.
        /// </summary>
        public bool IsEmpty()
        {
            return (this.VectorLayers.Count + this.RasterLayers.Count) == 0;
        }

        public void Load(string fileName)
        {
            var serializer = this.xmlSerializationFactory.CreateXmlSerialization();
            Settings.VisualizationSettings settings = serializer.DeserializeFromFile<VisualizationSettings>(fileName);
            // assignName is true, so the name stored in the file replaces the current one.
            this.LoadSettings(settings, true);
        }

        public void Save(string fileName)
        {
            var serializer = this.xmlSerializationFactory.CreateXmlSerialization();
            serializer.SerializeToFile(this.GetSettings(), fileName);
        }

        /// <summary>
        /// Keeps a clone of the given settings rather than the caller's object. The missing-section
        /// exceptions are thrown after the settings have been replaced; even then, the finally
        /// block resumes layout and sends the loaded notification.
        /// </summary>
        public void LoadSettings(VisualizationSettings visSettings, bool assignName)
        {
            this.Document.NotifyVisualizationLoadingSettings(this);
            this.SuspendLayerLayout();
            try
            {
                VisualizationSettings settings = this.xmlSerializationFactory.Clone<VisualizationSettings>(visSettings);
                if (!assignName)
                    settings.Name = this.Name;
                this.settings = settings;
                this.settings.Visualization = this;
                this.Document.AssignGroup(this);
                if (this.settings.VectorLayers == null)
                    throw new Exception(MSG_ThereIsNoVectorLayersSection);
                if (this.settings.RasterLayers == null)
                    throw new Exception(MSG_ThereIsNoRasterLayersSection);
                this.VectorLayers.LoadSettings(this.settings.VectorLayers);
                this.RasterLayers.LoadSettings(this.settings.RasterLayers);
            }
            finally
            {
                this.ResumeLayerLayout(true);
                this.Document.NotifyVisualizationLoadedSettings(this);
            }
        }

        /// <summary>
        /// Refreshes the settings from the live trees and the guide layer, then returns the object
        /// this view keeps rather than a copy, so changes to it affect this view.
        /// </summary>
        public VisualizationSettings GetSettings()
        {
            this.VectorLayers.StoreSettings();
            this.settings.VectorLayers = this.VectorLayers.Settings;
            if (this.Document.GuideLayer != null)
            {
                VisualVectorLayer vlayer = this.SearchVectorLayer(this.Document.GuideLayer);
                if (vlayer != null)
                {
                    if (this.settings.GuideLayer == null)
                        this.settings.GuideLayer = new VisualVectorLayerSettings();
                    this.settings.GuideLayer.CopyVisualSettingsFrom(vlayer.Settings);
                }
            }
            this.RasterLayers.StoreSettings();
            this.settings.RasterLayers = this.RasterLayers.Settings;
            return this.settings;
        }

        /// <summary>
        /// Reads CurrentExtension, which goes through Group, so Group must already be assigned.
        /// </summary>
        public VisualizationAmbientSettings GetAmbientSettings()
        {
            VisualizationAmbientSettings settings = new VisualizationAmbientSettings()
            {
                Name = this.Name,
                ViewerLayout = this.ViewerLayout,
            };
            settings.SetExtension(this.CurrentExtension);
            return settings;
        }

        /// <summary>
        /// The first caller wins: a call made while another group is already registered is ignored.
        /// </summary>
        public void BeginUpdatingGroupVisibility(VisualGroup group)
        {
            if (this.groupUpdatingVisibility == null)
                this.groupUpdatingVisibility = group;
        }

        /// <summary>
        /// Only the registered group ends the batch, with a single visibility notification for that
        /// group.
        /// </summary>
        public void EndUpdatingGroupVisibility(VisualGroup group)
        {
            if (this.groupUpdatingVisibility == group)
            {
                this.groupUpdatingVisibility = null;
                this.Document.NotifyVisualizationLayerVisibleChanged(group);
            }
        }

        public void Redraw()
        {
            if (this.painter != null)
                this.painter.RedrawCurrentBitmap();
        }

        internal void NotifyLayerVisibleChanged(VisualElement element)
        {
            if (this.groupUpdatingVisibility == null)
                this.Document.NotifyVisualizationLayerVisibleChanged(element);
        }

        internal void NotifyLayerNameChanged(VisualElement element)
        {
            this.Document.NotifyVisualizationLayerNameChanged(element);
        }

        /// <summary>
        /// The added notification always goes out at once; only the layout notification is deferred
        /// while layout is suspended.
        /// </summary>
        internal void NotifyLayerAdded(VisualElement element)
        {
            this.Document.NotifyVisualizationLayerAdded(element);
            if (this.suspendedLayerLayout > 0)
                this.pendingLayerLayouts++;
            else
                this.Document.NotifyVisualizationLayerLayoutChanged(this);
        }

        internal void NotifyLayerRemoved(VisualElement element)
        {
            this.Document.NotifyVisualizationLayerRemoved(element);
            if (this.suspendedLayerLayout > 0)
                this.pendingLayerLayouts++;
            else
                this.Document.NotifyVisualizationLayerLayoutChanged(this);
        }

        public void SuspendLayerLayout()
        {
            this.suspendedLayerLayout++;
        }

        /// <summary>
        /// Suspend and resume calls must be paired, and only the outermost resume acts. For
        /// example, suspend, two adds, then resume(true): pending goes from 0 to 2, one layout
        /// notification is sent, and pending returns to 0. Passing false discards the pending
        /// notifications.
        /// </summary>
        public void ResumeLayerLayout(bool performLayerLayout)
        {
            this.suspendedLayerLayout--;
            if (this.suspendedLayerLayout == 0 && this.pendingLayerLayouts > 0)
            {
                this.pendingLayerLayouts = 0;
                if (performLayerLayout)
                    this.Document.NotifyVisualizationLayerLayoutChanged(this);
            }
        }

        /// <summary>
        /// Extension history and the current extension are delegated to Group.
        /// </summary>
        public BoxEntity PreviousExtension { get { return this.Group.PreviousExtension; } }
        public void SetPreviousExtension() { this.Group.SetPreviousExtension(); }
        public BoxEntity NextExtension { get { return this.Group.NextExtension; } }
        public void SetNextExtension() { this.Group.SetNextExtension(); }
        public BoxEntity CurrentExtension { get { return this.Group.CurrentExtension; } set { this.Group.CurrentExtension = value; } }

        internal void NotifyLayerEnabledChanged(VisualElement element)
        {
            this.Document.NotifyVisualizationLayerEnabledChanged(element);
        }

        internal void NotifyLayerProgressPercentChanged(VisualElement element)
        {
            this.Document.NotifyVisualizationLayerProgressPercentChanged(element);
        }

        internal void NotifyLayerOpacityChanged(VisualElement element)
        {
            this.Document.NotifyVisualizationLayerOpacityChanged(element);
        }

        internal void NotifyLayerStateChanged(VisualElement element)
        {
            this.Document.NotifyVisualizationLayerStateChanged(element);
        }

        public VisualVectorLayer SearchVectorLayer(ILayer layer)
        {
            return this.VectorLayers.SearchLayer(layer) as VisualVectorLayer;
        }

        public VisualRasterLayer SearchRasterLayer(ILayer layer)
        {
            return this.RasterLayers.SearchLayer(layer) as VisualRasterLayer;
        }

        /// <summary>
        /// Calls Remove(true) on the first visual element found for the layer in the vector tree;
        /// returns false when the layer is not in this view.
        /// </summary>
        public bool RemoveVectorLayer(VectorLayer layer)
        {
            VisualVectorLayer visualLayer = this.SearchVectorLayer(layer);
            if (visualLayer != null)
            {
                visualLayer.Remove(true);
                return true;
            }
            return false;
        }

        public bool RemoveRasterLayer(RasterLayer layer)
        {
            VisualRasterLayer visualLayer = this.SearchRasterLayer(layer);
            if (visualLayer != null)
            {
                visualLayer.Remove(true);
                return true;
            }
            return false;
        }
    }
}
