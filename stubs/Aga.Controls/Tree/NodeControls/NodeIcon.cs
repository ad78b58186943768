// Stand-in for Aga.Controls.Tree.NodeControls.NodeIcon / NodeStateIcon (TreeViewAdv library, not served).
using System.Drawing;

namespace Aga.Controls.Tree.NodeControls
{
    /// <summary>Draws the Image the bound property returns; nothing when it returns null.</summary>
    public class NodeIcon : BindableControl
    {
        public ImageScaleMode ScaleMode { get; set; }

        public override Size MeasureSize(TreeNodeAdv node, DrawContext context)
        {
            return GetValue(node) is Image image ? image.Size : Size.Empty;
        }

        public override void Draw(TreeNodeAdv node, DrawContext context)
        {
            if (!(GetValue(node) is Image image)) return;
            Rectangle bounds = GetBounds(node, context);
            Rectangle target;
            if (ScaleMode == ImageScaleMode.Fit && image.Width > 0 && image.Height > 0)
            {
                float scale = System.Math.Min((float)bounds.Width / image.Width, (float)bounds.Height / image.Height);
                var size = new Size((int)(image.Width * scale), (int)(image.Height * scale));
                target = new Rectangle(bounds.X, bounds.Y + (bounds.Height - size.Height) / 2, size.Width, size.Height);
            }
            else
            {
                target = new Rectangle(bounds.X, bounds.Y + (bounds.Height - image.Height) / 2, image.Width, image.Height);
            }
            Region clip = context.Graphics.Clip;
            context.Graphics.SetClip(bounds);
            context.Graphics.DrawImage(image, target);
            context.Graphics.Clip = clip;
        }
    }

    /// <summary>An icon cell; like NodeIcon it shows the node's own image.</summary>
    public class NodeStateIcon : NodeIcon
    {
    }
}
