/*
 * Holds one node of a tree of visual elements: an ordered list of child layers and nested groups,
 * with name, visibility, collapsed and exclusive flags kept in a VisualGroupSettings object, and
 * with changes reported to the owning Visualization. The static helpers walk the tree depth-first
 * in list order to collect layers, reduce ranges and search for a layer. StoreSettings rebuilds
 * the settings tree from the live children before saving. LoadSettings does the reverse and builds
 * new children from a settings tree, which is how the settings constructor rebuilds a whole
 * subtree. Add also registers each layer in the Document's vector or raster layer list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;
using ZenlaVo.Common.DinaMap.DocumentModel.Settings;

namespace ZenlaVo.Common.DinaMap.DocumentModel
{
    /// <summary>
    /// Enumerating a group yields only its direct children; every recursive walk is done by the
    /// private static helpers below.
    /// </summary>
    public class VisualGroup : VisualElement, IEnumerable<VisualElement>
    {
        /// <summary>
        /// Enabled is set through its property, and the backing field starts false, so each new
        /// group notifies its Visualization of an enabled change while it is being built.
        /// </summary>
        public VisualGroup(Visualization visualization, string name, bool visible, bool exclusive)
            : base(visualization)
        {
            this.Enabled = true;
            this.ElementType = VisualElement.NodeGroup;
            this.List = new List<VisualElement>();
            this.Settings = new VisualGroupSettings(this, name, visible, exclusive);
        }

        /// <summary>
        /// Copies the given settings into a new VisualGroupSettings owned by this group, then calls
        /// LoadSettings with the original object to create the child elements from its list.
        /// </summary>
        public VisualGroup(Visualization visualization, VisualGroupSettings settings)
            : base(visualization)
        {
            this.Enabled = true;
            this.ElementType = VisualElement.NodeGroup;
            this.List = new List<VisualElement>();
            this.Settings = new VisualGroupSettings(this, settings);
            this.LoadSettings(settings);
        }

        /// <summary>
        /// Children in display order. The list is public, but only Add, Insert and Remove set
        /// Parent and send notifications.
        /// </summary>
        public List<VisualElement> List { get; private set; }
        public VisualGroupSettings Settings { get; private set; }
        /// <summary>
        /// Defaults to NodeGroup; the Visualization overrides it on its two root groups to mark
        /// them as the vector and raster roots.
        /// </summary>
        public sealed override int ElementType { get; set; }

        public override string Name
        {
            get { return this.Settings.Name; }
            set { this.Settings.Name = value; }
        }

        public override bool Visible
        {
            get { return this.Settings.Visible; }
            set { this.Settings.Visible = value; }
        }

        /// <summary>
        /// A group has no opacity of its own: reads always return 100 and assignments are ignored.
        /// </summary>
        public override int Opacity
        {
            get { return 100; }
            set { }
        }

        public bool Collapsed
        {
            get { return this.Settings.Collapsed; }
            set { this.Settings.Collapsed = value; }
        }

        public bool MutuallyExclusive
        {
            get { return this.Settings.MutuallyExclusive; }
            set { this.Settings.MutuallyExclusive = value; }
        }

        /// <summary>
        /// Derived from the descendants on every read (see GetMinRange); assignments are ignored,
        /// so a group's range cannot be set directly.
        /// </summary>
        public override double MinRange
        {
            get { return GetMinRange(this); }
            set { }
        }

        public override double MaxRange
        {
            get { return GetMaxRange(this); }
            set { }
        }

        private bool enabled;

        /// <summary>
        /// Only a real change is stored and reported, so assigning the same value twice raises one
        /// notification at most. Visible, by contrast, writes straight to settings and sends no
        /// notification from this class.
        /// </summary>
        public sealed override bool Enabled
        {
            get { return this.enabled; }
            set
            {
                if (this.enabled == value) return;
                this.enabled = value;
                this.Visualization.NotifyLayerEnabledChanged(this);
            }
        }

        public int Count
        {
            get { return this.List.Count; }
        }

        public VisualElement this[int index]
        {
            get { return this.List[index]; }
        }

        /// <summary>
        /// Each of these array properties walks the whole subtree and allocates a new array on
        /// every read, in depth-first list order.
        /// </summary>
        public VectorLayer[] AllVectorLayers
        {
            get
            {
                List<VectorLayer> list = new List<VectorLayer>();
                GetAllVectorLayers(list, this);
                return list.ToArray();
            }
        }

        public RasterLayer[] AllRasterLayers
        {
            get
            {
                List<RasterLayer> list = new List<RasterLayer>();
                GetAllRasterLayers(list, this);
                return list.ToArray();
            }
        }

        public VectorLayer[] EnabledVectorLayers
        {
            get
            {
                List<VectorLayer> list = new List<VectorLayer>();
                GetEnabledVectorLayers(list, this);
                return list.ToArray();
            }
        }

        public RasterLayer[] EnabledRasterLayers
        {
            get
            {
                List<RasterLayer> list = new List<RasterLayer>();
                GetEnabledRasterLayers(list, this);
                return list.ToArray();
            }
        }

        /// <summary>
        /// A layer counts as visible here when its own Visible and Enabled flags are both true. The
        /// flags of enclosing groups are not checked, so a layer under a hidden group is still
        /// returned.
        /// </summary>
        public VectorLayer[] VisibleVectorLayers
        {
            get
            {
                List<VectorLayer> list = new List<VectorLayer>();
                GetVisibleVectorLayers(list, this);
                return list.ToArray();
            }
        }

        public RasterLayer[] VisibleRasterLayers
        {
            get
            {
                List<RasterLayer> list = new List<RasterLayer>();
                GetVisibleRasterLayers(list, this);
                return list.ToArray();
            }
        }

        /// <summary>
        /// Returns the visual wrappers rather than the layers, and tests only Visible, not Enabled.
        /// </summary>
        public VisualRasterLayer[] VisibleVisualRasterLayers
        {
            get
            {
                List<VisualRasterLayer> list = new List<VisualRasterLayer>();
                GetAllVisibleVisualRasterLayers(list, this);
                return list.ToArray();
            }
        }
        
        public VisualVectorLayer[] VisibleVisualVectorLayers
        {
            get
            {
                List<VisualVectorLayer> list = new List<VisualVectorLayer>();
                GetAllVisibleVisualVectorLayers(list, this);
                return list.ToArray();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<VisualElement>)this).GetEnumerator();
        }

        /// <summary>
        /// Enumerates the live list, so adding or removing children inside a foreach over the group
        /// makes the enumerator throw.
        /// </summary>
        public IEnumerator<VisualElement> GetEnumerator()
        {
            return this.List.GetEnumerator();
        }

        /// <summary>
        /// Rewrites this group's settings tree from its current children, recursively, so that the
        /// settings mirror the live tree.
        /// </summary>
        internal void StoreSettings()
        {
            StoreSettings(this);
        }

        private static void StoreSettings(VisualGroup group)
        {
            // Clearing first keeps children removed since the last store out of the saved list.
            group.Settings.List.Clear();
            foreach (VisualElement element in group)
            {
                // A nested group stores its own subtree first and then appends its settings
                // object, so the saved order matches the display order.
                if (element is VisualGroup)
                {
                    var subgroup = element as VisualGroup;
                    StoreSettings(subgroup);
                    group.Settings.List.Add(subgroup.Settings);
                }
                else if (element is VisualVectorLayer)
                {
                    var visLayer = (VisualVectorLayer)element;
                    var layer = visLayer.Layer;
                    // A vector element with no loaded layer is left out of the saved settings
                    // entirely.
                    if (layer == null) continue;
                    // A layer flagged ExcludeFromSettings is kept only when it has a LinkedLayer.
                    // For example, ExcludeFromSettings true with LinkedLayer null is skipped,
                    // while any layer with ExcludeFromSettings false is stored.
                    if (!layer.ExcludeFromSettings || layer.LinkedLayer != null)
                        group.Settings.List.Add(visLayer.Settings);
                }
                else if (element is VisualRasterLayer)
                {
                    // Raster layers are stored with no filter. Elements that are neither groups
                    // nor layers are not stored at all.
                    var visLayer = (VisualRasterLayer)element;
                    group.Settings.List.Add(visLayer.Settings);
                }
            }
        }

        /// <summary>
        /// Replaces the children with new elements built from the settings list. The old children
        /// are dropped from List with no unload and no removed notification, while each new child
        /// goes through Add and raises an added notification.
        /// </summary>
        internal void LoadSettings(VisualGroupSettings groupSettings)
        {
            this.Name = groupSettings.Name;
            this.Visible = groupSettings.Visible;
            this.Collapsed = groupSettings.Collapsed;
            this.List.Clear();
            foreach (VisualElementSettings element in groupSettings.List)
            {
                // Nested group settings recurse through the settings constructor, which calls
                // LoadSettings on the new group.
                if (element is VisualGroupSettings)
                    this.Add(new VisualGroup(this.Visualization, (VisualGroupSettings)element));
                else if (element is VisualVectorLayerSettings)
                {
                    VisualVectorLayerSettings visSettings = (VisualVectorLayerSettings)element;
                    // For Visor documents the ranges are zeroed on the settings object itself, so
                    // the passed settings tree is changed. Zero means no limit in the range
                    // filters below.
                    if (this.Visualization.Document.IsForVisor)
                    {
                        visSettings.MinRange = 0;
                        visSettings.MaxRange = 0;
                    }
                    this.Add(new VisualVectorLayer(this.Visualization, visSettings));
                }
                else if (element is VisualRasterLayerSettings)
                {
                    VisualRasterLayerSettings visSettings = (VisualRasterLayerSettings)element;
                    if (this.Visualization.Document.IsForVisor)
                    {
                        visSettings.MinRange = 0;
                        visSettings.MaxRange = 0;
                    }
                    this.Add(new VisualRasterLayer(this.Visualization, visSettings));
                }
            }
        }

        /// <summary>
        /// Returns the Name held in settings.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Copies the name, visibility and exclusive flag into a new group. The copy gets the same
        /// Parent, but it is not added to that parent's list. Each child is cloned and added
        /// through Add, so cloned layers go through document registration and raise added
        /// notifications.
        /// </summary>
        public override VisualElement Clone()
        {
            var group = new VisualGroup(this.Visualization, this.Name, this.Visible, this.MutuallyExclusive)
                            {
                                Parent = this.Parent,
                                ElementType = this.ElementType
                            };
            foreach (VisualElement element in this.List)
               group.Add(element.Clone());
            return group;
        }

        /// <summary>
        /// Registers the element's underlying layer in the Document's VectorLayers or RasterLayers
        /// list unless it is already there. Several visual elements pointing at one layer therefore
        /// leave a single entry in the document list.
        /// </summary>
        public void Add(VisualElement element)
        {
            var vvlayer = element as VisualVectorLayer;
            if (vvlayer != null && vvlayer.Layer != null && !this.Visualization.Document.VectorLayers.Contains(vvlayer.Layer))
                this.Visualization.Document.VectorLayers.Add(vvlayer.Layer);
            var vrlayer = element as VisualRasterLayer;
            if (vrlayer != null && vrlayer.Layer != null && !this.Visualization.Document.RasterLayers.Contains(vrlayer.Layer))
                this.Visualization.Document.RasterLayers.Add(vrlayer.Layer);
            // In a Visor document every added element has its ranges cleared; for groups this has
            // no effect, because their range setters do nothing.
            if (this.Visualization.Document.IsForVisor)
            {
                element.MaxRange = 0;
                element.MinRange = 0;
            }
            // The element is appended and given its Parent before the notification, so listeners
            // see it already attached.
            this.List.Add(element);
            element.Parent = this;
            this.Visualization.NotifyLayerAdded(element);
        }

        /// <summary>
        /// Skips the document registration and the Visor range clearing that Add performs. An index
        /// at or beyond Count appends, but a negative index still makes List.Insert throw.
        /// </summary>
        public void Insert(int index, VisualElement element)
        {
            if (index >= this.List.Count)
                this.List.Add(element);
            else
                this.List.Insert(index, element);
            element.Parent = this;
            this.Visualization.NotifyLayerAdded(element);
        }

        /// <summary>
        /// Returns false and changes nothing when the element is not a direct child; nested
        /// elements must be removed from their own group. With unloadLayer set, the element, or a
        /// group's whole subtree, is unloaded before the removed notification, and Parent is
        /// cleared last.
        /// </summary>
        public bool Remove(VisualElement element, bool unloadLayer)
        {
            bool removed = this.List.Remove(element);
            if (removed)
            {
                if (unloadLayer)
                    RemoveElement(element);
                this.Visualization.NotifyLayerRemoved(element);
                element.Parent = null;
            }
            return removed;
        }

        /// <summary>
        /// Unloads every descendant and empties this group and its subgroups while layer layout is
        /// suspended. No per-element removed notifications are sent from here; listeners learn of
        /// the change through the single layout notification. The finally block keeps the suspend
        /// count balanced if unloading throws.
        /// </summary>
        public void Clear()
        {
            this.Visualization.SuspendLayerLayout();
            try
            {
                RemoveElement(this);
                this.Visualization.Document.NotifyVisualizationLayerLayoutChanged(this.Visualization);
            }
            finally
            {
                this.Visualization.ResumeLayerLayout(true);
            }
        }

        /// <summary>
        /// Layers call their own remove methods. A group copies its children, empties its list and
        /// then unloads each copy, so the loop never enumerates a list that is being changed.
        /// </summary>
        private static void RemoveElement(VisualElement element)
        {
            if (element is VisualVectorLayer)
                ((VisualVectorLayer)element).RemoveVectorLayer();
            else if (element is VisualRasterLayer)
                ((VisualRasterLayer)element).RemoveRasterLayer();
            else if (element is VisualGroup)
            {
                VisualGroup group = (VisualGroup)element;
                List<VisualElement> elements = new List<VisualElement>(group);
                group.List.Clear();
                foreach (VisualElement e in elements)
                    RemoveElement(e);
            }
        }

        public int IndexOf(VisualElement element)
        {
            return List.IndexOf(element);
        }

        /// <summary>
        /// Returns the smallest positive MinRange among the descendants, reducing nested groups
        /// first; values of 0 or less are skipped as unlimited. With no positive value the result
        /// is 0. For example, children with 0, 500 and a subgroup whose minimum is 200 give 200.
        /// </summary>
        private static double GetMinRange(VisualGroup group)
        {
            double min = double.MaxValue;
            foreach (VisualElement element in group)
            {
                double minrange = element is VisualGroup ? GetMinRange((VisualGroup)element) : element.MinRange;
                if (minrange > 0 && minrange < min)
                    min = minrange;
            }
            return min != double.MaxValue ? min : 0;
        }

        /// <summary>
        /// Returns the largest positive MaxRange among the descendants, or 0 when there is none.
        /// For example, children with 0, 5000 and 20000 give 20000.
        /// </summary>
        private static double GetMaxRange(VisualGroup group)
        {
            double max = 0;
            foreach (VisualElement element in group)
            {
                double maxrange = element is VisualGroup ? GetMaxRange((VisualGroup)element) : element.MaxRange;
                if (maxrange > 0 && maxrange > max)
                    max = maxrange;
            }
            return max;
        }

        private static void GetVisibleVectorLayers(List<VectorLayer> list, VisualGroup group)
        {
            foreach (VisualElement element in group)
            {
                if (element is VisualGroup)
                    GetVisibleVectorLayers(list, element as VisualGroup);
                else if (element is VisualVectorLayer && element.Visible && element.Enabled)
                    list.Add(((VisualVectorLayer)element).Layer);
            }
        }

        private static void GetVisibleRasterLayers(List<RasterLayer> list, VisualGroup group)
        {
            foreach (VisualElement element in group)
            {
                if (element is VisualGroup)
                    GetVisibleRasterLayers(list, element as VisualGroup);
                else if (element is VisualRasterLayer && element.Visible && element.Enabled)
                    list.Add(((VisualRasterLayer)element).Layer);
            }
        }

        /// <summary>
        /// Divides the extension by 10000 before comparing it with each layer's stored ranges; an
        /// extension of 50000000 is compared as 5000. The result is reversed, so it runs from the
        /// last child in list order to the first.
        /// </summary>
        public VisualVectorLayer[] GetVisibleVisualVectorLayers(double extension)
        {
            List<VisualVectorLayer> list = new List<VisualVectorLayer>();
            GetVisibleVisualVectorLayers(list, extension / 10000, this);
            list.Reverse();
            return list.ToArray();
        }
        
        public VisualRasterLayer[] GetVisibleVisualRasterLayers(double extension)
        {
            List<VisualRasterLayer> list = new List<VisualRasterLayer>();
            GetVisibleVisualRasterLayers(list, extension / 10000, this);
            list.Reverse();
            return list.ToArray();
        }
        
        /// <summary>
        /// Passes the level unscaled. The int converts to double and goes through the same range
        /// test, so a level of 12 is compared directly with MinRange and MaxRange.
        /// </summary>
        public VisualVectorLayer[] GetVisibleVisualVectorLayers(Int32 level)
        {
            List<VisualVectorLayer> list = new List<VisualVectorLayer>();
            GetVisibleVisualVectorLayers(list, level, this);
            list.Reverse();
            return list.ToArray();
        }
        
        public VisualRasterLayer[] GetVisibleVisualRasterLayers(Int32 level)
        {
            List<VisualRasterLayer> list = new List<VisualRasterLayer>();
            GetVisibleVisualRasterLayers(list, level, this);
            list.Reverse();
            return list.ToArray();
        }
        
        private static void GetAllVectorLayers(List<VectorLayer> list, VisualGroup group)
        {
            foreach (VisualElement element in group)
            {
                if (element is VisualGroup)
                    GetAllVectorLayers(list, element as VisualGroup);
                else if (element is VisualVectorLayer)
                    list.Add(((VisualVectorLayer)element).Layer);
            }
        }

        private static void GetAllRasterLayers(List<RasterLayer> list, VisualGroup group)
        {
            foreach (VisualElement element in group)
            {
                if (element is VisualGroup)
                    GetAllRasterLayers(list, element as VisualGroup);
                else if (element is VisualRasterLayer)
                    list.Add(((VisualRasterLayer)element).Layer);
            }
        }

        private static void GetEnabledVectorLayers(List<VectorLayer> list, VisualGroup group)
        {
            foreach (VisualElement element in group)
            {
                if (element is VisualGroup)
                    GetEnabledVectorLayers(list, element as VisualGroup);
                else if (element is VisualVectorLayer && element.Enabled)
                    list.Add(((VisualVectorLayer)element).Layer);
            }
        }
        
        private static void GetEnabledRasterLayers(List<RasterLayer> list, VisualGroup group)
        {
            foreach (VisualElement element in group)
            {
                if (element is VisualGroup)
                    GetEnabledRasterLayers(list, element as VisualGroup);
                else if (element is VisualRasterLayer && element.Enabled)
                    list.Add(((VisualRasterLayer)element).Layer);
            }
        }
        
        private static void GetVisibleVisualVectorLayers(List<VisualVectorLayer> list, double extension, VisualGroup group)
        {
            foreach (VisualElement element in group)
            {
                if (element is VisualGroup)
                    GetVisibleVisualVectorLayers(list, extension, element as VisualGroup);
                else if (element is VisualVectorLayer && element.Visible && element.Enabled)
                {
                    VisualVectorLayer layer = (VisualVectorLayer)element;
                    // Keeps the layer when the extension is not positive, when neither range is
                    // positive, or when the extension lies inside every positive bound; because &&
                    // binds tighter than ||, the min and max tests together form the third
                    // alternative. The ranges come from Settings, not the element properties. For
                    // example, with MinRange 1000 and MaxRange 0, an extension of 500 is dropped
                    // and 2000 is kept.
                    if (!(extension > 0) || ((!(layer.Settings.MinRange > 0) && !(layer.Settings.MaxRange > 0)) || (!(layer.Settings.MinRange > 0) || !(extension < layer.Settings.MinRange)) &&
                        (!(layer.Settings.MaxRange > 0) || !(extension > layer.Settings.MaxRange))))
                        list.Add(layer);
                }
            }
        }
        
        /// <summary>
        /// Tests only Visible, so disabled layers are included.
        /// </summary>
        private static void GetAllVisibleVisualVectorLayers(List<VisualVectorLayer> list, VisualGroup group)
        {
            foreach (VisualElement element in group)
            {
                if (element is VisualGroup)
                    GetAllVisibleVisualVectorLayers(list, element as VisualGroup);
                else if (element is VisualVectorLayer && element.Visible)
                    list.Add((VisualVectorLayer)element);
            }
        }
        
        private static void GetAllVisibleVisualRasterLayers(List<VisualRasterLayer> list, VisualGroup group)
        {
            foreach (VisualElement element in group)
            {
                if (element is VisualGroup)
                    GetAllVisibleVisualRasterLayers(list, element as VisualGroup);
                else if (element is VisualRasterLayer && element.Visible)
                    list.Add((VisualRasterLayer)element);
            }
        }
        
        private static void GetVisibleVisualRasterLayers(List<VisualRasterLayer> list, double extension, VisualGroup group)
        {
            foreach (VisualElement element in group)
            {
                if (element is VisualGroup)
                    GetVisibleVisualRasterLayers(list, extension, element as VisualGroup);
                else if (element is VisualRasterLayer && element.Visible && element.Enabled)
                {
                    VisualRasterLayer layer = (VisualRasterLayer)element;
                    // Applies the same range rule as the vector filter, to raster layers.
                    if (!(extension > 0) || ((!(layer.Settings.MinRange > 0) && !(layer.Settings.MaxRange > 0)) || (!(layer.Settings.MinRange > 0) || !(extension < layer.Settings.MinRange)) &&
                        (!(layer.Settings.MaxRange > 0) || !(extension > layer.Settings.MaxRange))))
                        list.Add(layer);
                }
            }
        }

        /// <summary>
        /// Searches depth-first and returns the first vector or raster element whose Layer matches,
        /// or null. When two elements refer to the same layer, only the first in list order is
        /// found.
        /// </summary>
        public VisualElement SearchLayer(ILayer layer)
        {
            return SearchLayer(this, layer);
        }

        private static VisualElement SearchLayer(VisualGroup group, ILayer layer)
        {
            foreach (VisualElement element in group)
            {
                if (element is VisualVectorLayer)
                {
                    if ((element as VisualVectorLayer).Layer != layer) continue;
                    return element;
                }
                
                if (element is VisualRasterLayer)
                {
                    if ((element as VisualRasterLayer).Layer != layer) continue;
                    return element;
                }
                
                if (element is VisualGroup)
                {
                    VisualElement subelement = SearchLayer(element as VisualGroup, layer);
                    if (subelement != null) return subelement;
                }
            }
            return null;
        }
    }
}
