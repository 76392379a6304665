/*
 * Copies pixels between two caller-owned buffers over their overlapping width and height, stepping
 * each buffer by its own row pitch.
 */
using System;

using UTCommonDOTNET;

namespace UTImgProc
{
    /// <summary>
    /// 图像操作
    /// </summary>
    public static class ImgOper8
    {
        #region 图像拷贝
        // Copies row by row over the part that both sizes share.
        public static unsafe void ImgCopy(ImgInfo src, ImgInfo dst)
        {
            // Uses the source bit depth: 100 pixels at 24 bits per pixel copy 300 bytes.
            int rowBytes = Math.Min(src.GetWidth(), dst.GetWidth()) * src.bitPerPixel / 8;
            int rows = Math.Min(src.GetHeight(), dst.GetHeight());
            byte* s = (byte*)src.GetImagePtr();
            byte* d = (byte*)dst.GetImagePtr();
            for (int y = 0; y < rows; y++)
            {
                // The long cast keeps large offsets from overflowing int.
                Buffer.MemoryCopy(s + (long)y * src.rowpitch, d + (long)y * dst.rowpitch, rowBytes, rowBytes);
            }
        }
        #endregion
    }
}
