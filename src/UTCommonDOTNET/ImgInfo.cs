using System;

namespace UTCommonDOTNET
{
    /// <summary>
    /// 图像信息：调用者持有的像素缓冲区
    /// </summary>
    public class ImgInfo
    {
        #region 字段
        public int bitPerPixel;
        public int width;
        public int height;
        // Bytes from one row to the next.
        public int rowpitch;
        // The first pixel of the buffer.
        public IntPtr pImgMem;
        public bool bROI;
        #endregion

        #region 方法
        public int GetWidth()
        {
            return width;
        }

        public int GetHeight()
        {
            return height;
        }

        public IntPtr GetImagePtr()
        {
            return pImgMem;
        }
        #endregion
    }
}
