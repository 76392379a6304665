/*
 * Warps an image by a 3x3 perspective model in managed code. Each destination pixel is mapped back
 * through the inverse model and sampled from the source, so the model itself maps source positions
 * to destination positions. The pointer overload does the work, and the ImgInfo overload only
 * supplies whole-image rectangles and each image's row pitch.
 */
using System;
using System.Drawing;

using UT_Registration;
using UTCommonDOTNET;

namespace IppCls
{
    /// <summary>
    /// 透视变换，在C#中计算（代替Intel IPP）
    /// </summary>
    public static class IppFunction
    {
        #region 透视变换
        /// <summary>
        /// Each destination pixel (x, y) in dstRoi takes the source value at the inverse of model
        /// applied to (x, y), where that point lies inside srcRoi; elsewhere it is left unchanged.
        /// interpolationBits 4 or 8: bilinear with fractions cut to that many bits; else nearest.
        /// </summary>
        public static unsafe void UTWarpPerspective(
            IntPtr pSrc,
            IntPtr pDst,
            int srcWidth,
            int srcHeight,
            int srcStep,
            int dstStep,
            Rectangle srcRoi,
            Rectangle dstRoi,
            double[] model,
            int bitPerPixel,
            int interpolationBits)
        {
            int bytes = bitPerPixel / 8;
            // Any other value, including 0, selects nearest-neighbour sampling.
            int bits = (interpolationBits == 4 || interpolationBits == 8) ? interpolationBits : 0;
            // Weight scale: 16 for 4 bits, 256 for 8 bits.
            int one = 1 << bits;
            // Clipping to the image keeps every read inside the buffer; roi.Left and roi.Top are
            // then at least 0.
            Rectangle roi = Rectangle.Intersect(srcRoi, new Rectangle(0, 0, srcWidth, srcHeight));
            double[] inverse = ImgRegister.inverseModel(model);
            byte* src = (byte*)pSrc;
            for (int y = dstRoi.Top; y < dstRoi.Bottom; y++)
            {
                // long keeps row and column offsets from overflowing int on large images.
                byte* d = (byte*)pDst + (long)y * dstStep + (long)dstRoi.Left * bytes;
                for (int x = dstRoi.Left; x < dstRoi.Right; x++, d += bytes)
                {
                    double sx, sy;
                    ImgRegister.mapPoint(inverse, x, y, out sx, out sy);
                    if (bits == 0)
                    {
                        //最近邻
                        double nx = Math.Floor(sx + 0.5), ny = Math.Floor(sy + 0.5);
                        if (!(nx >= roi.Left && nx < roi.Right && ny >= roi.Top && ny < roi.Bottom))
                            continue;
                        byte* s = src + (long)ny * srcStep + (long)nx * bytes;
                        for (int b = 0; b < bytes; b++)
                        {
                            d[b] = s[b];
                        }
                    }
                    else
                    {
                        //双线性，越过最后一行或列时取其本身
                        if (!(sx >= roi.Left && sx <= roi.Right - 1 && sy >= roi.Top && sy <= roi.Bottom - 1))
                            continue;
                        // sx and sy are at least 0 here, so the cast truncates to the floor.
                        int x0 = (int)sx, y0 = (int)sy;
                        // Example: sx = 3.5 with 8 bits gives x0 = 3 and wx = 128.
                        int wx = (int)((sx - x0) * one), wy = (int)((sy - y0) * one);
                        // At the last column or row the neighbour is clamped to itself; the weight
                        // there is 0 when sx lies exactly on it.
                        long x1 = Math.Min(x0 + 1, roi.Right - 1) * bytes;
                        byte* r0 = src + (long)y0 * srcStep, r1 = src + (long)Math.Min(y0 + 1, roi.Bottom - 1) * srcStep;
                        for (int b = 0; b < bytes; b++)
                        {
                            long i0 = (long)x0 * bytes + b, i1 = x1 + b;
                            int top = r0[i0] * (one - wx) + r0[i1] * wx;
                            int bottom = r1[i0] * (one - wx) + r1[i1] * wx;
                            // Adding half of one*one rounds. Example with 8 bits, neighbours 10
                            // and 20, wx = 128, wy = 0: top = 3840, and (3840*256 + 32768) >> 16 =
                            // 15.
                            d[b] = (byte)((top * (one - wy) + bottom * wy + one * one / 2) >> (2 * bits));
                        }
                    }
                }
            }
        }

        // The same over both whole images.
        public static void UTWarpPerspective(ImgInfo src, ImgInfo dst, double[] model, int interpolationBits)
        {
            // The source's bits per pixel is used for both images, so they must share a pixel
            // format.
            UTWarpPerspective(
                src.GetImagePtr(),
                dst.GetImagePtr(),
                src.GetWidth(),
                src.GetHeight(),
                src.rowpitch,
                dst.rowpitch,
                new Rectangle(0, 0, src.GetWidth(), src.GetHeight()),
                new Rectangle(0, 0, dst.GetWidth(), dst.GetHeight()),
                model,
                src.bitPerPixel,
                interpolationBits);
        }
        #endregion
    }
}
