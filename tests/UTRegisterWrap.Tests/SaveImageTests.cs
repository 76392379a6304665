/*
 * Saves a 5 by 3 grey image and reads the BMP back to check its header fields, palette offset and
 * each padded row.
 */
using System;
using System.IO;

using Xunit;

namespace UTRegisterWrap.Tests
{
    public class SaveImageTests
    {
        [Fact]
        public void SaveImage_WritesA8BitBmpWithPaddedRowsBottomUp()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bmp");
            // Pixel values 10*y + x make every row distinct; 5 bytes a row pad to 8.
            ClsRegWrap.SaveImage(Images.Gray(5, 3, (x, y) => (byte)(10 * y + x), out byte[] px), path);
            byte[] bmp = File.ReadAllBytes(path);
            File.Delete(path);

            Assert.Equal("BM", System.Text.Encoding.ASCII.GetString(bmp, 0, 2));
            int offset = BitConverter.ToInt32(bmp, 10);
            Assert.Equal(14 + 40 + 1024, offset);
            Assert.Equal(5, BitConverter.ToInt32(bmp, 18));
            Assert.Equal(3, BitConverter.ToInt32(bmp, 22));
            Assert.Equal(8, BitConverter.ToInt16(bmp, 28));
            Assert.Equal(offset + 3 * 8, bmp.Length);
            for (int y = 0; y < 3; y++)
            {
                // Bottom-up storage: image row 0 is the last row in the file.
                int row = offset + (2 - y) * 8;
                Assert.Equal(px[(y * 5)..(y * 5 + 5)], bmp[row..(row + 5)]);
                Assert.Equal(new byte[3], bmp[(row + 5)..(row + 8)]);
            }
        }
    }
}
