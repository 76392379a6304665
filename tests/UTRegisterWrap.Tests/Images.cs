/*
 * Test helpers. They build 8-bit images in pinned arrays, so the address ImgInfo holds stays
 * valid, with packed rows (rowpitch = width). They also turn models into UTVectorF, narrowing each
 * element to float.
 */
using System;
using System.Runtime.InteropServices;

using UTCommonDOTNET;

namespace UTRegisterWrap.Tests
{
    // 8-bit images in pinned arrays, and models as UTVectorF.
    internal static class Images
    {
        public static ImgInfo Gray(int w, int h, Func<int, int, byte> value, out byte[] px)
        {
            px = GC.AllocateArray<byte>(w * h, pinned: true);
            for (int i = 0; i < px.Length; i++)
            {
                // Pixel i sits at column i % w and row i / w.
                px[i] = value(i % w, i / w);
            }
            return new ImgInfo { bitPerPixel = 8, width = w, height = h, rowpitch = w, pImgMem = Marshal.UnsafeAddrOfPinnedArrayElement(px, 0) };
        }

        public static UTVectorF Vector(params double[] model)
        {
            UTVectorF v = new UTVectorF();
            foreach (double d in model)
            {
                v.addelement((float)d);
            }
            return v;
        }
    }
}
