// Stand-in for the NineRays report engine's boxes, pictures and text (the engine is not served).
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using NineRays.Basics.Drawing;
using NineRays.Basics.Text;

namespace NineRays.Reporting.DOM
{
    /// <summary>A rectangle with a fill and a border.</summary>
    public class Box : ReportControl
    {
        [Category("Appearance")]
        public Border Border { get; set; }

        [Category("Appearance")]
        public FillPattern Fill { get; set; }

        protected override void PopulateProperties(ReportControl production)
        {
            base.PopulateProperties(production);
            var box = production as Box;
            if (box == null) return;
            box.Border = Border;
            box.Fill = Fill;
        }

        /// <summary>Fill, then the content, then the border on top.</summary>
        protected override void OnPaint(PaintArguments args)
        {
            RectangleF r = DisplayRectangle;
            if (Fill != null)
                using (Brush brush = Fill.CreateBrush(r))
                    args.Graphics.FillRectangle(brush, r);
            PaintContent(args);
            if (Border != null)
                Border.Draw(args.Graphics, r);
            else if (args.DesignMode)
                using (var pen = new Pen(Color.LightGray) { DashStyle = DashStyle.Dot })
                    args.Graphics.DrawRectangle(pen, 0, 0, r.Width, r.Height);
        }

        protected virtual void PaintContent(PaintArguments args)
        {
        }
    }

    public enum PictureSizeMode
    {
        Normal,
        StretchImage,
        Zoom,
        CenterImage
    }

    /// <summary>A box showing an image.</summary>
    public class Picture : Box
    {
        [Category("Appearance")]
        public Image Image { get; set; }

        [Category("Appearance")]
        public ContentAlignment ImageAlign { get; set; } = ContentAlignment.MiddleCenter;

        [Category("Appearance")]
        public PictureSizeMode SizeMode { get; set; } = PictureSizeMode.Zoom;

        protected override void PopulateProperties(ReportControl production)
        {
            base.PopulateProperties(production);
            var picture = production as Picture;
            if (picture == null) return;
            picture.Image = Image;
            picture.ImageAlign = ImageAlign;
            picture.SizeMode = SizeMode;
        }

        protected override void PaintContent(PaintArguments args)
        {
            if (Image == null) return;
            SizeF size = Size;
            // Normal and CenterImage draw the image at its own size (96 dpi), Zoom keeps its proportions.
            float w = Image.Width, h = Image.Height;
            switch (SizeMode)
            {
                case PictureSizeMode.StretchImage:
                    w = size.Width;
                    h = size.Height;
                    break;
                case PictureSizeMode.Zoom:
                    float f = System.Math.Min(size.Width / w, size.Height / h);
                    w *= f;
                    h *= f;
                    break;
            }
            ContentAlignment a = SizeMode == PictureSizeMode.CenterImage ? ContentAlignment.MiddleCenter : ImageAlign;
            float x = 0, y = 0;
            if (a == ContentAlignment.TopCenter || a == ContentAlignment.MiddleCenter || a == ContentAlignment.BottomCenter) x = (size.Width - w) / 2;
            if (a == ContentAlignment.TopRight || a == ContentAlignment.MiddleRight || a == ContentAlignment.BottomRight) x = size.Width - w;
            if (a == ContentAlignment.MiddleLeft || a == ContentAlignment.MiddleCenter || a == ContentAlignment.MiddleRight) y = (size.Height - h) / 2;
            if (a == ContentAlignment.BottomLeft || a == ContentAlignment.BottomCenter || a == ContentAlignment.BottomRight) y = size.Height - h;
            GraphicsState state = args.Graphics.Save();
            args.Graphics.IntersectClip(DisplayRectangle);
            args.Graphics.DrawImage(Image, x, y, w, h);
            args.Graphics.Restore(state);
        }
    }

    /// <summary>A box with text. Text may hold [source.member] expressions, filled from the data
    /// sources when the template is rendered.</summary>
    public class TextBox : Box
    {
        private readonly TextFormat textFormat = new TextFormat();

        [Category("Data")]
        public string Text { get; set; } = "";

        [Category("Appearance")]
        public TextFormat TextFormat
        {
            get { return textFormat; }
        }

        protected override void PopulateProperties(ReportControl production)
        {
            base.PopulateProperties(production);
            var text = production as TextBox;
            if (text == null) return;
            text.Text = Engine != null ? Engine.ExpandText(Text) : Text;
            textFormat.CopyTo(text.textFormat);
        }

        protected override void PaintContent(PaintArguments args)
        {
            if (string.IsNullOrEmpty(Text)) return;
            using (var brush = new SolidBrush(textFormat.TextColor))
            using (StringFormat sf = textFormat.CreateStringFormat())
                args.Graphics.DrawString(Text, textFormat.Font, brush, DisplayRectangle, sf);
        }
    }
}
