/*
 * Resamples a source bitmap into a destination bitmap. For each destination pixel, a precomputed
 * table gives the source position to sample, and the chosen interpolation turns that fractional
 * position into one ARGB colour. Both bitmaps stay locked through FastPixelAccessor for the whole
 * pass, and its edge clamping lets sample positions fall outside the source.
 */
using System;
using System.Drawing;
using ZenlaVo.Common.Types.Drawing;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.Drawing
{
    public class BitmapService
    {
        public static void Transform(Bitmap src, Bitmap dst, DoublePoint[,] SrcToDstPixelMapping, InterpolationType interpolationType)
        {
            using(var fpSrc = new FastPixelAccessor(src))
            using(var fpDst = new FastPixelAccessor(dst))
            {
                for (var yDst = 0; yDst < dst.Height; yDst++)
                {
                    for (var xDst = 0; xDst < dst.Width; xDst++)
                    {
                        // The table is indexed [x, y], so its first dimension must cover the
                        // destination width and its second the height. A null entry leaves that
                        // destination pixel as it was.
                        var srcCoords = SrcToDstPixelMapping[xDst, yDst];
                        if (ReferenceEquals(srcCoords, null)) continue;
                        var tx = srcCoords.X;
                        var ty = srcCoords.Y;
                        var color = Interpolate(fpSrc, tx, ty, interpolationType);
                        fpDst.SetBytes(xDst, yDst, color);
                    }
                }
            }
        }

        private static byte[] Interpolate(FastPixelAccessor fpa, double tx, double ty, InterpolationType interpolationType)
        {
            var color = new byte[4];
            // An interpolation type not handled below returns the all-zero array, which SetBytes
            // writes as fully transparent black.
            switch (interpolationType)
            {
                case InterpolationType.NearestNeighbor:
                    color = InterpolateNearestNeighbor(fpa, tx, ty);
                    break;
                case InterpolationType.BiLinear:
                    color = InterpolateBilinear(fpa, tx, ty);
                    break;
            }
            return color;
        }
        private static byte[] InterpolateBilinear(FastPixelAccessor fpa, double tx, double ty)
        {
            var ret = new byte[4];
            var px = (int)Math.Floor(tx);
            var py = (int)Math.Floor(ty);
            var Fx = tx - px;
            var Fy = ty - py;
            var Cx = 1d - Fx;
            var Cy = 1d - Fy;
            var p1 = fpa.GetBytes(px, py);
            var p2 = fpa.GetBytes(px, py + 1);
            var p3 = fpa.GetBytes(px + 1, py);
            var p4 = fpa.GetBytes(px + 1, py + 1);
            // Blends vertically first, then horizontally, channel by channel in A, R, G, B order,
            // and each cast truncates. E.g. tx = 2.25, ty = 5.5 gives Fx = .25 and Fy = .5; with
            // p1 = 100, p2 = 200 and p3 = p4 = 0, a channel gets c12 = 150, c34 = 0 and a result
            // of 150 * .75 = 112.
            for (var i = 0; i < 4; i++)
            {
                var c12 = (byte)(p1[i]*Cy + p2[i]*Fy);
                var c34 = (byte)(p3[i]*Cy + p4[i]*Fy);
                ret[i] = (byte)(c12*Cx + c34*Fx);
            }
            return ret;
        }

        private static byte[] InterpolateNearestNeighbor(FastPixelAccessor fpa, double tx, double ty)
        {
            // Math.Round sends midpoints to the even neighbour, so 2.5 samples column 2 and 3.5
            // samples column 4.
            var i = (int)Math.Round(tx);
            var j = (int)Math.Round(ty);
            return fpa.GetBytes(i, j);
        }
    }
}
