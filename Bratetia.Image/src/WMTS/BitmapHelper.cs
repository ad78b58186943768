/*
 * Pairs a bitmap with its bounding rectangle, a coordinates string and, optionally, a url, and
 * owns the bitmap so that disposing the helper disposes the image too.
 */
namespace Bratetia.Image.WMTS
{
    using System;
    using System.Drawing;

    public class BitmapHelper : IDisposable
    {
        public System.Drawing.RectangleF Bounds;
        public System.Drawing.Bitmap Image;
        public string Coordinates;
        public string url;
        private bool disposed = false;

        /// <summary>
        /// Leaves url null.
        /// </summary>
        public BitmapHelper(Bitmap image, RectangleF bounds, string coordinates)
        {
            this.Bounds = bounds;
            this.Image = image;
            this.Coordinates = coordinates;
        }

        public BitmapHelper(Bitmap image, RectangleF bounds, string coordinates, string url)
        {
            this.Bounds = bounds;
            this.Image = image;
            this.Coordinates = coordinates;
            this.url = url;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The bitmap is released only when disposing is true; later calls skip the release because
        /// the disposed flag is already set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing && (this.Image != null))
                {
                    this.Image.Dispose();
                }
            }
            this.disposed = true;
        }
    }
}
