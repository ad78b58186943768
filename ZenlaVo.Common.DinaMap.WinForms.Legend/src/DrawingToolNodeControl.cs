/*
 * Paints a small legend swatch in a tree column for each vector layer node and reports how much
 * room that swatch needs. Draw and MeasureSize both read the VisualElement from the LayerTreeNode
 * held in the node's Tag, and both go through IsVisible with the layer's MinRange and MaxRange, so
 * a layer out of range gets no swatch. Draw wraps the layer in a settings UI object that supplies
 * pens, brushes, the symbol image and label flags. It then picks a symbol by geometry type: an
 * image for IsPuntual types, a three-segment line for IsLineal types, and a filled, outlined
 * rectangle for the rest. Last, it overlays "A" for labelling and "Th" for thematic styling,
 * placing them according to which of the two are active.
 */
using System.Windows.Forms;
using Aga.Controls.Tree;
using Aga.Controls.Tree.NodeControls;
using System.Drawing;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.DinaMap.WinForms.DrawingProperties;

namespace ZenlaVo.Common.DinaMap.WinForms.Legend {
    public class DrawingToolNodeControl : BindableControl {
        #region StringFormats
        /// <summary>
        /// Every one of these centres vertically. sfLeft and sfRight split the cell when both the
        /// label and thematic marks are drawn, and sfCenter is used when only one of them is.
        /// </summary>
        private static readonly StringFormat sfLeft = new StringFormat { Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Center };
        private static readonly StringFormat sfCenter = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
        private static readonly StringFormat sfRight = new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Center };
        #endregion

        #region Preferred Size
        private const int width = 28;
        private const int height = 28;
        private static readonly Size defaultSize = new Size(width, height);
        /// <summary>
        /// Keeps the row height but takes no width; MeasureSize returns it for a vector layer that
        /// is out of range.
        /// </summary>
        private static readonly Size onlyHeight = new Size(0, height);
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public DrawingToolNodeControl() {
            LeftMargin = 0;
        }

        /// <summary>
        /// Overrides Draw member to build a custom control
        /// </summary>
        public override void Draw(TreeNodeAdv node, DrawContext context) {
            // Tag is cast directly, so every node this control draws must carry a LayerTreeNode; a
            // Tag of another type throws here.
            VisualElement visualElement = ((LayerTreeNode)node.Tag).Element;
            VisualVectorLayer visualVectorLayer = visualElement as VisualVectorLayer;
            // Non-vector elements and out-of-range layers are left blank, which matches the size
            // MeasureSize gives them.
            if (visualVectorLayer is null || !IsVisible(visualElement, visualVectorLayer.Settings.MinRange, visualVectorLayer.Settings.MaxRange)) { return; }
            // The settings UI object is disposed when drawing ends, and nothing read from it is
            // kept beyond this block.
            using (VisualVectorLayerSettingsUI vectorLayerSettingsUI = new VisualVectorLayerSettingsUI(visualVectorLayer)) {
                Rectangle bounds = GetBounds(node, context);
                // Shrinks the cell by 2 pixels on each side horizontally and 4 vertically; a 28x28
                // cell at the origin becomes a 24x20 area at (2,4).
                bounds.Inflate(-2, -4);
                var vectorLayer = visualVectorLayer.Layer;
                // Draw DrawingTool symbol
                if (vectorLayer?.Metadata != null) {
                    var geomType = vectorLayer.Metadata.EntityType;
                    if (geomType.IsPuntual()) {
                        Rectangle symbolArea = bounds;
                        // Keeps point symbols square and centred: for a 24x20 area, X moves right
                        // by (24-20)/2 = 2 and the width becomes 20.
                        if (bounds.Width > bounds.Height) {
                            symbolArea.X = bounds.X + ((bounds.Width - bounds.Height) / 2);
                            symbolArea.Width = bounds.Height;
                        }
                        if (vectorLayerSettingsUI.SymbolImage != null) {
                            context.Graphics.DrawImage(vectorLayerSettingsUI.SymbolImage, symbolArea);
                        }
                    }
                    else if (geomType.IsLineal()) {
                        if (vectorLayerSettingsUI.LineVisible && vectorLayerSettingsUI.LinePen != null) {
                            // Draws a zigzag in thirds from the bottom-left corner to the
                            // top-right corner. For a 24x20 area at (2,4), the steps are 8 and 6,
                            // giving (2,24) to (10,10) to (18,16) to (26,4).
                            int acrossStartX = bounds.Width / 3;
                            int acrossStartY = bounds.Height / 3;
                            int startLeft = bounds.Left;
                            int startBottom = bounds.Top + bounds.Height;
                            int acrossLeft = bounds.Left + acrossStartX;
                            int acrossBottom = bounds.Top + acrossStartY;
                            int acrossRight = acrossLeft + acrossStartX;
                            int acrossTop = acrossBottom + acrossStartY;
                            int endRight = bounds.Left + bounds.Width;
                            int endTop = bounds.Top;
                            // The back-colour pen is drawn first along the same path, so the main
                            // pen lays over it.
                            if (vectorLayerSettingsUI.LineBackColorPen != null) {
                                context.Graphics.DrawLine(vectorLayerSettingsUI.LineBackColorPen, startLeft, startBottom, acrossLeft, acrossBottom);
                                context.Graphics.DrawLine(vectorLayerSettingsUI.LineBackColorPen, acrossLeft, acrossBottom, acrossRight, acrossTop);
                                context.Graphics.DrawLine(vectorLayerSettingsUI.LineBackColorPen, acrossRight, acrossTop, endRight, endTop);
                            }
                            context.Graphics.DrawLine(vectorLayerSettingsUI.LinePen, startLeft, startBottom, acrossLeft, acrossBottom);
                            context.Graphics.DrawLine(vectorLayerSettingsUI.LinePen, acrossLeft, acrossBottom, acrossRight, acrossTop);
                            context.Graphics.DrawLine(vectorLayerSettingsUI.LinePen, acrossRight, acrossTop, endRight, endTop);
                        }
                    }
                    else {
                        // Any other geometry is shown as a rectangle: the fill goes first, then
                        // the optional back-colour outline, then the main outline on top.
                        if (vectorLayerSettingsUI.FillVisible && vectorLayerSettingsUI.FillBrush != null) {
                            context.Graphics.FillRectangle(vectorLayerSettingsUI.FillBrush, bounds);
                        }
                        if (vectorLayerSettingsUI.LineVisible && vectorLayerSettingsUI.LinePen != null) {
                            if (vectorLayerSettingsUI.LineBackColorPen != null) {
                                context.Graphics.DrawRectangle(vectorLayerSettingsUI.LineBackColorPen, bounds);
                            }
                            context.Graphics.DrawRectangle(vectorLayerSettingsUI.LinePen, bounds);
                        }
                    }
                }

                // Draw Font of labeling
                bool hasLabel = vectorLayerSettingsUI.TextVisible &&
                    !string.IsNullOrEmpty(vectorLayerSettingsUI.TextLabel) &&
                    vectorLayerSettingsUI.TextFont != null && vectorLayerSettingsUI.TextBrush != null;

                // The thematic mark needs a visible thematic with at least one condition and an
                // attribute name.
                bool hasThematic = vectorLayerSettingsUI.Thematic.Visible &&
                    vectorLayerSettingsUI.Thematic.Conditions.Count > 0 && !string.IsNullOrEmpty(vectorLayerSettingsUI.Thematic.AttributeName);

                // Setup the drawing strings with format
                StringFormat labelFormat = null, thematicFormat = null;
                // With both marks active, the label goes left and the thematic mark right in the
                // same bounds. With only one, it is centred. With neither, both formats stay null
                // and no text is drawn.
                if (hasLabel && hasThematic) {
                    labelFormat = sfLeft;
                    thematicFormat = sfRight;
                }
                else if (hasLabel) {
                    labelFormat = sfCenter;
                }
                else if (hasThematic) {
                    thematicFormat = sfCenter;
                }

                // Draw label and thematic
                if (labelFormat != null) { context.Graphics.DrawString("A", context.Font, vectorLayerSettingsUI.TextBrush, bounds, labelFormat); }
                // The thematic mark always uses a red brush, whatever the layer's settings say.
                if (thematicFormat != null) { context.Graphics.DrawString("Th", context.Font, Brushes.Red, bounds, thematicFormat); }
            }
        }

        /// <summary>
        /// Calculates the proper size to display according with the visibility of the layer
        /// </summary>
        public override Size MeasureSize(TreeNodeAdv node, DrawContext context) {
            VisualElement visualElement = ((LayerTreeNode)node.Tag).Element;
            VisualVectorLayer visualVectorLayer = visualElement as VisualVectorLayer;
            if (visualVectorLayer != null) {
                // Non-vector elements get Size.Empty, so the column reserves neither width nor
                // height for them.
                return IsVisible(visualElement, visualVectorLayer.Settings.MinRange, visualVectorLayer.Settings.MaxRange) ? defaultSize : onlyHeight;
            }
            return Size.Empty;
        }

        /// <summary>
        /// Evaluates whether the element is visible in the current visible area.
        /// </summary>
        private static bool IsVisible(VisualElement element, double settingsMinArea, double settingsMaxArea) {
            // Needs the element to be visible and enabled, to have a transform, and to have a
            // nonzero AreaVisible/10000 that falls within the bounds. A bound of zero or less is
            // ignored. For example, AreaVisible 5,000,000 gives 500, which passes a MinRange of
            // 100 but fails a MaxRange of 400.
            bool result = (element.Visible && element.Enabled);
            if (result) {
                // Without a transform no area can be measured, so the element counts as hidden.
                if (element.Visualization.Trf == null) { return false; }
                double area_calc = element.Visualization.Trf.AreaVisible / 10000;
                if (area_calc == 0) { return false; }
                if (settingsMinArea > 0 || settingsMaxArea > 0) {
                    if ((settingsMinArea > 0 && area_calc < settingsMinArea) || (settingsMaxArea > 0 && area_calc > settingsMaxArea)) {
                        result = false;
                    }
                }
            }
            return result;
        }
    }
}
