/*
 * Gives pointer-based read and write access to a bitmap's pixels by locking its whole area as
 * 32-bit ARGB for as long as the accessor lives. The constructor locks through Load and Dispose
 * unlocks, so every accessor must be disposed before the bitmap is used or locked again. Pixels
 * are reached through a ColorARGB pointer at Scan0 offset by y * width + x. Most accessors clamp
 * out-of-range coordinates to the nearest edge pixel.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace ZenlaVo.Common.Drawing
{
    /// <summary>
    /// Allows very fast access to pixels of bitmaps. Because bitmaps can be stored in less than 32bit per pixel
    /// data format, this is a problem solver. Please take in mind that you have to dispose this instance to
    /// unlock the underlying bitmap back. Usage as follows:
    /// using (FastPixelAccessor fpa = new FastPixelAccessor(source)) {
    ///   // .. do something with the fpa
    /// }
    /// </summary>
    public class FastPixelAccessor : IDisposable
    {
        /// <summary>
        /// The field order B, G, R, A mirrors the in-memory byte order of a 32bpp ARGB pixel on
        /// little-endian machines, so a pointer to this struct overlays exactly one pixel.
        /// </summary>
        internal struct ColorARGB
        {
            public byte B;

            public byte G;

            public byte R;

            public byte A;

            public ColorARGB(Color color)
            {
                A = color.A;
                R = color.R;
                G = color.G;
                B = color.B;
            }

            public ColorARGB(byte a, byte r, byte g, byte b)
            {
                A = a;
                R = r;
                G = g;
                B = b;
            }

            public Color ToColor()
            {
                return Color.FromArgb(A, R, G, B);
            }
        }

        private readonly Bitmap bitmap;

        // bitmap data
        private BitmapData bitmapData;

        private int height;

        // pointer to start of bitmap data
        private unsafe ColorARGB* startingPosition;

        private int width;

        public FastPixelAccessor(Bitmap bitmap)
        {
            this.bitmap = bitmap;
            Load();
        }

        #region IDisposable Members

        public void Dispose()
        {
            if (bitmap != null)
                bitmap.UnlockBits(bitmapData);
        }

        #endregion

        public unsafe void Load()
        {
            width = bitmap.Width;
            height = bitmap.Height;
            // Requesting Format32bppArgb makes GDI+ present pixels of any stored format as 4 bytes
            // each, which the ColorARGB pointer arithmetic relies on. Writes reach the bitmap when
            // UnlockBits runs in Dispose.
            bitmapData = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite,
                                         PixelFormat.Format32bppArgb);
            startingPosition = (ColorARGB*)(void*)bitmapData.Scan0;
        }

        public unsafe Color GetPixel(int x, int y)
        {
            // Clamps to the nearest edge: x = -3 reads column 0, and x = width + 5 reads column
            // width - 1.
            if (x >= width) x = width - 1;
            if (x < 0) x = 0;
            if (y >= height) y = height - 1;
            if (y < 0) y = 0;

            ColorARGB* p = startingPosition + (y * width) + x;

            return Color.FromArgb(p->A, p->R, p->G, p->B);
        }

        public void SetPixel(int x, int y, Color color)
        {
            SetPixel(x, y, color.A, color.R, color.G, color.B);
        }

        public unsafe void SetPixel(int x, int y, byte A, byte R, byte G, byte B)
        {
            if (x >= width) x = width - 1;
            if (x < 0) x = 0;
            if (y >= height) y = height - 1;
            if (y < 0) y = 0;

            ColorARGB* p = startingPosition + (y * width) + x;

            p->A = A;
            p->B = B;
            p->G = G;
            p->R = R;
        }

        public unsafe void SetPixelBGR(int x, int y, byte* bytes)
        {
            // Unlike the other accessors, this one does no clamping. It reads three bytes in B, G,
            // R order from the pointer and always writes alpha 255.
            ColorARGB* p = startingPosition + (y*width) + x;

            p->A = 255;
            p->B = *bytes;
            p->G = *(bytes + 1);
            p->R = *(bytes + 2);
        }

        public unsafe int GetInt(int x, int y)
        {
            if (x >= width) x = width - 1;
            if (x < 0) x = 0;
            if (y >= height) y = height - 1;
            if (y < 0) y = 0;

            int* p = (int*)(startingPosition + (y * width) + x);

            // The mask drops the high byte, which is alpha, so the result is 0xRRGGBB.
            return (*p) & 0xffffff;
        }

        public unsafe void SetInt(int x, int y, int v)
        {
            if (x >= width) x = width - 1;
            if (x < 0) x = 0;
            if (y >= height) y = height - 1;
            if (y < 0) y = 0;

            // All 32 bits are written, so the high byte of v becomes alpha; for example,
            // 0x00FF0000 writes red with alpha 0.
            int* p = (int*)(startingPosition + (y * width) + x);
            *p = v;
        }

        public byte[] GetBytes(int x, int y)
        {
            var c = GetPixel(x, y);
            // Returns bytes in A, R, G, B order, the order SetBytes expects and BitmapService
            // interpolates.
            return new byte[] { c.A, c.R, c.G, c.B };
        }

        public void SetBytes(int x, int y, byte[] bytes)
        {
            var color = Color.FromArgb(bytes[0], bytes[1], bytes[2], bytes[3]);
            SetPixel(x,y,color);
        }
    }
}
