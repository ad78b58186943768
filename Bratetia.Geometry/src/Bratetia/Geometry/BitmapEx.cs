using System;
using System.Drawing;
using Bratetia.Geometry;

namespace Bratetia.Geometry
{
    /// <summary>
    /// representa un bitmap enlazado a una extensión UTM
    /// </summary>
    public class BitmapEx : IDisposable
    {
        /// <summary>
        /// Set once the first Dispose call runs; later calls skip the bitmap release.
        /// </summary>
        private bool disposed = false;
        /// <summary>
        /// enlaza el bitmap con su UTM box
        /// </summary>
        /// <param name="bmp">imagen</param>
        /// <param name="ube">UTM box</param>
        public BitmapEx(Image bmp, UtmBox ube)
        {
            bitmap = bmp;
            utmbox = ube;
        }
        /// <summary>
        /// bitmap blanco
        /// </summary>
        /// <param name="n">ancho</param>
        /// <param name="m">alto</param>
        public BitmapEx(int n, int m)
        {
            bitmap = new System.Drawing.Bitmap(n, m);
        }
     



        /// <summary>
        /// Releases the wrapped image and suppresses finalization. The image cannot be used after
        /// this.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// devuelve el propio bitmap
        /// </summary>
        /// <param name="bme">BitmapEx</param>
        /// <returns>devuelve el propio bitmap</returns>
        public static implicit operator System.Drawing.Bitmap(BitmapEx bme)
        {
            return (System.Drawing.Bitmap)bme.bitmap;
        }

        /// <summary>
        /// devuelve la imagen
        /// </summary>
        /// <param name="bme">BitmapEx</param>
        /// <returns>devuelve la imagen</returns>
        public static implicit operator System.Drawing.Image(BitmapEx bme)
        {
            return bme.bitmap;
        }
        #region propiedades
        /// <summary>
        /// bitmap 
        /// </summary>
        public Image Bitmap
        {
	        get { return bitmap;}
	        set { bitmap = value;}
        }
        private Image bitmap;
        /// <summary>
        /// UTM box de la imagen
        /// </summary>
        public UtmBox UtmBox
        {
	        get { return utmbox;}
	        set { utmbox = value;}
        }
        private UtmBox utmbox;
        #endregion
        #region Dispose
        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="disposing">disposing</param>
        protected virtual void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!this.disposed)
            {
                // If disposing equals true, dispose all managed
                // and unmanaged resources.
                if (disposing)
                {
                    // Release managed resources.
                    if (bitmap != null)
                    {
                        bitmap.Dispose();
                    }
                }
            }
            // Set even when disposing is false, so a later explicit Dispose will not touch the
            // image.
            disposed = true;
        }
        #endregion
    }
}
