/*
 * Copies a caller's pixel buffer into a packed array and writes it as an uncompressed BMP.
 * FromImgInfo must run before Save, which uses the size, depth and pixels it stored; Dispose only
 * drops the array.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

using UTCommonDOTNET;

namespace UTImg
{
    /// <summary>
    /// 图像对象：保存为未压缩的BMP
    /// </summary>
    public class UTImage : IDisposable
    {
        private byte[] m_pixels;   // rows packed, top row first
        private int m_width;
        private int m_height;
        private int m_bitPerPixel;

        #region 方法
        // Takes a copy of the pixels.
        public void FromImgInfo(ImgInfo info)
        {
            m_width = info.GetWidth();
            m_height = info.GetHeight();
            m_bitPerPixel = info.bitPerPixel;
            // Source row padding is dropped: an 8-bit row 5 pixels wide keeps 5 bytes, whatever
            // its rowpitch.
            int rowBytes = m_width * m_bitPerPixel / 8;
            m_pixels = new byte[rowBytes * m_height];
            for (int y = 0; y < m_height; y++)
            {
                Marshal.Copy(info.GetImagePtr() + y * info.rowpitch, m_pixels, y * rowBytes, rowBytes);
            }
        }

        // 8 bits a pixel with a grey palette, 24 and 32 as they stand; rows bottom-up, padded to 4 bytes.
        public void Save(string path)
        {
            int rowBytes = m_width * m_bitPerPixel / 8;
            // BMP rows are padded to a multiple of 4 bytes, so 5 becomes 8.
            int padded = (rowBytes + 3) / 4 * 4;
            int paletteSize = m_bitPerPixel == 8 ? 256 : 0;
            // Pixel data starts after the two headers and the palette: at 1078 for 8 bits, 54
            // otherwise.
            int offset = 14 + 40 + paletteSize * 4;
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                //BITMAPFILEHEADER
                w.Write((byte)'B');
                w.Write((byte)'M');
                w.Write(offset + padded * m_height);
                w.Write(0);
                w.Write(offset);
                //BITMAPINFOHEADER
                w.Write(40);
                w.Write(m_width);
                // A positive height marks bottom-up rows, matching the reversed write loop below.
                w.Write(m_height);
                w.Write((short)1);
                w.Write((short)m_bitPerPixel);
                w.Write(0);   // BI_RGB
                w.Write(padded * m_height);
                w.Write(2835);   // 72 dpi
                w.Write(2835);
                w.Write(paletteSize);
                w.Write(0);
                for (int i = 0; i < paletteSize; i++)
                {
                    // Blue, green, red and reserved, with equal values making grey level i.
                    w.Write(new byte[] { (byte)i, (byte)i, (byte)i, 0 });
                }
                // Zero bytes filling each row to its padded width.
                byte[] pad = new byte[padded - rowBytes];
                for (int y = m_height - 1; y >= 0; y--)
                {
                    w.Write(m_pixels, y * rowBytes, rowBytes);
                    w.Write(pad);
                }
            }
        }

        public void Dispose()
        {
            m_pixels = null;
        }
        #endregion
    }
}
