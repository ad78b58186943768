/*
 * Adapts a map document's VisualElement into a legend tree node, giving the tree its label,
 * tooltip, three-state visibility checkbox and icon. Name, ToolTip and Icon each test the
 * element's runtime type in turn and build their result from its layer and provider. VisibleState
 * reads visibility recursively through nested groups and writes it back the same way, wrapping
 * group changes in the visualization's Begin/EndUpdatingGroupVisibility pair. Reading the state of
 * a group also rewrites that group's own Visible flag to match its children. The icons are static
 * bitmaps shared by every node.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Providers;

namespace ZenlaVo.Common.DinaMap.WinForms.Legend
{
    public class LayerTreeNode
    {
        /// <summary>
        /// Each resource bitmap is passed through MakeTransparent once, when the class is first
        /// used, and the altered bitmap is kept for all nodes.
        /// </summary>
        protected static Image imageLayerDisabled = MakeTransparent(global::ZenlaVo.Common.DinaMap.WinForms.Legend.Properties.Resources.exclamation);
        protected static Image imageVectorLayer = MakeTransparent(global::ZenlaVo.Common.DinaMap.WinForms.Legend.Properties.Resources.vector);
        protected static Image imageLinkedLayer = MakeTransparent(global::ZenlaVo.Common.DinaMap.WinForms.Legend.Properties.Resources.calendar_link);
        protected static Image imageGuideLayer = MakeTransparent(global::ZenlaVo.Common.DinaMap.WinForms.Legend.Properties.Resources.table_relationship);
        protected static Image imageRasterLayer = MakeTransparent(global::ZenlaVo.Common.DinaMap.WinForms.Legend.Properties.Resources.picture);
        protected static Image imageFile = MakeTransparent(global::ZenlaVo.Common.DinaMap.WinForms.Legend.Properties.Resources.database);
        protected static Image imageTables = MakeTransparent(global::ZenlaVo.Common.DinaMap.WinForms.Legend.Properties.Resources.table);
        protected static Image imageDataSources = MakeTransparent(global::ZenlaVo.Common.DinaMap.WinForms.Legend.Properties.Resources.table_link);


        /// <summary>
        /// Shows the provider name under non-linked vector layers, the same as passing true to the
        /// other constructor.
        /// </summary>
        public LayerTreeNode(VisualElement element)
            : this(element, true)
        {

        }

        /// <summary>
        /// Read only by Name. When false, a non-linked vector layer's label is just its element
        /// name. Linked layers show their date either way.
        /// </summary>
        private readonly bool displayProviderName;
        public LayerTreeNode(VisualElement element, bool displayProviderName)
        {
            Element = element;
            this.displayProviderName = displayProviderName;
        }

        public VisualElement Element { get; set; }

        /// <summary>
        /// The label can span two lines for vector layers. The setter writes only Element.Name, so
        /// reading the label back can return more text than was set.
        /// </summary>
        public string Name
        {
            get
            {
                // A Visualization is labelled by its ToString result, not by its Name.
                if(Element is Visualization)
                    return Element.ToString();

                if(Element is VisualVectorLayer)
                {
                    VisualVectorLayer element = (VisualVectorLayer)Element;
                    VectorLayer layer = element.Layer;
                    string text = element.Name;

                    // A vector layer with no layer or no provider shows only its name.
                    if (layer != null && layer.Provider != null)
                    {
                        if (layer.IsLink)
                        {
                            // Times are appended only when the time of day is not zero. A value at
                            // 14:30 gets " HH:mm", while one at exactly midnight shows the day
                            // alone.
                            string format = "dd/MM/yyyy";
                            // A missing Date falls back to the current moment, which rarely falls
                            // at midnight, so the time is usually shown.
                            DateTime date = layer.Date ?? DateTime.Now;
                            if (date.TimeOfDay != new TimeSpan())
                            {
                                format += " HH:mm";
                            }
                            text = text + "\n" + date.ToString(format);
                        }
                        else if (displayProviderName)
                        {
                            text = text + "\n" + layer.Provider.Name;
                        }
                    }

                    return text;
                }

                if (Element is VisualRasterLayer)
                    return ((VisualRasterLayer)Element).Name;

                return Element.Name;
            }
            set
            {
                Element.Name = value;
            }
        }

        /// <summary>
        /// Returns an empty string for element types without a case and for layers that lack a
        /// layer or provider.
        /// </summary>
        public string ToolTip
        {
            get
            {
                if (Element is VisualVectorLayer)
                {
                    VisualVectorLayer element = (VisualVectorLayer)Element;
                    VectorLayer layer = element.Layer;

                    if (layer != null && layer.Provider != null)
                    {
                        string tooltip = Element.Name + "\n" + layer.Provider.Name;
                        if (layer.Provider.Url != null)
                        {
                            string localPath = layer.Provider.Url.LocalPath;
                            // A semicolon in the local path is read as a list of several paths.
                            // The provider's file list for this layer is preferred. Otherwise the
                            // path is split at each semicolon onto its own line.
                            if (localPath.IndexOf(";") != -1)
                            {
                                String[] files = layer.Provider.GetFiles(layer.LayerName);
                                if (files != null && files.Length != 0)
                                {
                                    localPath = Types.Helpers.ListToString(files, "\n");
                                }
                                else
                                {
                                    localPath = localPath.Replace(";", "\n");
                                }
                            }

                            // An empty path adds no blank line to the tooltip.
                            if (!string.IsNullOrEmpty(localPath))
                            {
                                tooltip = tooltip + "\n" + localPath;
                            }
                        }

                        if (layer.IsLink)
                        {
                            string format = "dd/MM/yyyy";
                            DateTime date = layer.Date ?? DateTime.Now;
                            if (date.TimeOfDay != new TimeSpan())
                            {
                                format += " HH:mm";
                            }
                            // The user-facing text stays in the language used throughout the
                            // interface. The date format follows the same midnight rule as Name.
                            tooltip = tooltip + "\nVisualizando datos a fecha " + date.ToString(format);
                        }

                        return tooltip;
                    }
                }

                if (Element is VisualRasterLayer)
                {
                    RasterLayer layer = ((VisualRasterLayer)Element).Layer;
                    if (layer != null && layer.Provider != null)
                    {
                        // The Url is concatenated directly, so a null Url adds an empty last line.
                        return Element.Name + "\n" + layer.Provider.Name + "\n" + layer.Provider.Url;
                    }
                }

                if (Element is VisualDataSource)
                {
                    VisualDataSource element = (VisualDataSource)Element;
                    return element.DataSource.FileName;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Setting a group brackets the recursive change with Begin/EndUpdatingGroupVisibility. The
        /// finally block keeps the pair balanced even if a child throws.
        /// </summary>
        public CheckState VisibleState
        {
            get
            {
                return GetCheckState(Element);
            }
            set
            {
                VisualGroup group = Element as VisualGroup;
                if (group != null)
                {
                    group.Visualization.BeginUpdatingGroupVisibility(group);
                    try
                    {
                        SetCheckState(group, value);
                    }
                    finally
                    {
                        group.Visualization.EndUpdatingGroupVisibility(group);
                    }
                }
                else
                {
                    SetCheckState(Element, value);
                }
            }
        }

        /// <summary>
        /// A leaf maps Visible to Checked or Unchecked. A group is Checked or Unchecked only when
        /// every descendant agrees, and Indeterminate otherwise.
        /// </summary>
        private static CheckState GetCheckState(VisualElement element)
        {
            if (!(element is VisualGroup))
            {
                return (element.Visible) ? CheckState.Checked : CheckState.Unchecked;
            }

            CheckState? result = null;

            VisualGroup group = (VisualGroup)element;
            foreach (VisualElement e in group)
            {
                CheckState s = GetCheckState(e);
                // The loop stops at the first disagreement. With children Checked, Unchecked,
                // Checked, it returns Indeterminate on the second child.
                if (result != null && result != s)
                {
                    return CheckState.Indeterminate;
                }
                result = s;
            }

            // With no children to consult, an empty group reports its own flag.
            if (result == null) // empty group
            {
                return (group.Visible) ? CheckState.Checked : CheckState.Unchecked;
            }
            else
            {
                // When all children agree, the group's Visible flag is synced to them, which makes
                // this reader also a writer.
                if (result == CheckState.Checked)
                {
                    group.Visible = true;
                    return CheckState.Checked;
                }
                else if (result == CheckState.Unchecked)
                {
                    group.Visible = false;
                    return CheckState.Unchecked;
                }
                else
                {
                    // Reached when every child is itself Indeterminate.
                    return CheckState.Indeterminate;
                }
            }
        }

        /// <summary>
        /// Only leaves and empty groups have their Visible flag set directly. A non-empty group's
        /// flag is updated the next time GetCheckState reads it.
        /// </summary>
        private static void SetCheckState(VisualElement element, CheckState state)
        {
            // Clicking a mixed checkbox always shows everything. For example, a group with one
            // visible and one hidden child becomes fully Checked even if Unchecked was requested.
            // The test is repeated at each level of the recursion.
            if (GetCheckState(element) == CheckState.Indeterminate)
            {
                state = CheckState.Checked;
            }

            bool visible = (state == CheckState.Checked);

            if (!(element is VisualGroup))
            {
                element.Visible = visible;
                return;
            }

            VisualGroup group = (VisualGroup)element;
            // Empty groups have no children to carry the state, so the group's own flag stores it.
            if (group.Count == 0) // empty group
            {
                group.Visible = visible;
                return;
            }

            foreach (VisualElement e in group)
            {
                SetCheckState(e, state);
            }
        }

        /// <summary>
        /// Category nodes for raster and vector layers and all groups get no icon.
        /// </summary>
        public Image Icon
        {
            get
            {
                if(Element.ElementType == VisualElement.NodeRasterLayers)
                    return null;

                if (Element.ElementType == VisualElement.NodeVectorLayers)
                    return null;

                if (Element is VisualGroup)
                    return null;

                if (Element is VisualVectorLayer)
                {
                    // The disabled icon takes priority over every other vector layer icon.
                    if(!Element.Enabled)
                    {
                        return imageLayerDisabled;
                    }

                    VectorLayer layer = ((VisualVectorLayer)Element).Layer;
                    // The linked check comes before the guide layer check, so a linked layer that
                    // is also the document's guide layer shows the link icon.
                    if (layer.IsLink)
                    {
                        return imageLinkedLayer;
                    }
                    else if (Element.Visualization.Document.GuideLayer == layer)
                        return imageGuideLayer;
                    else
                        return imageVectorLayer;
                }
                
                if(Element is VisualRasterLayer)
                {
                    if (!Element.Enabled)
                    {
                        return imageLayerDisabled;
                    }

                    return imageRasterLayer;
                }

                // The element types checked after this point each map to one fixed icon. Any other
                // type gets null.
                if (Element is VisualElementFile)
                    return imageFile;
                if (Element is VisualTable)
                    return imageTables;
                if (Element is VisualDataSource)
                    return imageDataSources;

                return null;
            }
        }

        /// <summary>
        /// Uses the colour of the top-left pixel as the transparent key, so that pixel must be
        /// background. The bitmap is changed in place, and the same instance is returned.
        /// </summary>
        private static Image MakeTransparent(Bitmap bitmap)
        {
            bitmap.MakeTransparent(bitmap.GetPixel(0,0));
            return bitmap;
        }
    }
}
