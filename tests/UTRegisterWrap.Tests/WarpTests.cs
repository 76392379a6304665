/*
 * Warps small pattern images through ClsRegWrap.UTRegByModel and checks every pixel for a shift, a
 * destination origin, half-pixel rounding, and models that must give a plain copy.
 */
using System.Collections.Generic;
using System.Drawing;

using UTCommonDOTNET;
using Xunit;

namespace UTRegisterWrap.Tests
{
    public class WarpTests
    {
        /// <summary>
        /// Values vary along both axes, so a pixel taken from the wrong place is caught.
        /// </summary>
        static byte Pattern(int x, int y) => (byte)((x * 7 + y * 11) % 200);

        [Fact]
        public void WholeImage_MovesByTheModelAndLeavesTheUncoveredBand()
        {
            ImgInfo src = Images.Gray(20, 16, Pattern, out byte[] s);
            ImgInfo dst = Images.Gray(20, 16, (x, y) => 255, out byte[] d);

            ClsRegWrap.UTRegByModel(src, dst, Images.Vector(1, 0, 3, 0, 1, 2, 0, 0, 1));

            // The model shifts by (3, 2): destination (x, y) holds source (x-3, y-2), and the left
            // three columns and top two rows keep 255.
            for (int y = 0; y < 16; y++)
                for (int x = 0; x < 20; x++)
                    Assert.Equal(x >= 3 && y >= 2 ? s[(y - 2) * 20 + x - 3] : 255, d[y * 20 + x]);
        }

        [Fact]
        public void DstOrigin_FillsTheDestinationWithTheRegionStartingThere()
        {
            ImgInfo src = Images.Gray(20, 16, Pattern, out byte[] s);
            ImgInfo dst = Images.Gray(8, 6, (x, y) => 255, out byte[] d);

            ClsRegWrap.UTRegByModel(src, dst, Images.Vector(1, 0, 3, 0, 1, 2, 0, 0, 1), new UTPoint { x = 10, y = 5 });

            // Destination (x, y) stands for whole-image position (x+10, y+5), which the shift by
            // (3, 2) takes from source (x+7, y+3).
            for (int y = 0; y < 6; y++)
                for (int x = 0; x < 8; x++)
                    Assert.Equal(s[(y + 3) * 20 + x + 7], d[y * 8 + x]);
        }

        [Fact]
        public void HalfPixelMove_WithEightBits_GivesTheRoundedMean()
        {
            ImgInfo src = Images.Gray(12, 4, (x, y) => (byte)(x * x * 3 + y), out byte[] s);
            ImgInfo dst = Images.Gray(12, 4, (x, y) => 0, out byte[] d);

            ClsRegWrap.UTRegByModel(src, dst, Images.Vector(1, 0, 0.5, 0, 1, 0, 0, 0, 1), n32InterpolationBits: 8);

            // Column 0 is skipped because its source lies at -0.5; elsewhere both neighbours weigh
            // 128 of 256, giving (a + b + 1) / 2.
            for (int y = 0; y < 4; y++)
                for (int x = 1; x < 12; x++)
                    Assert.Equal((s[y * 12 + x - 1] + s[y * 12 + x] + 1) / 2, d[y * 12 + x]);
        }

        [Fact]
        public void ModelFailingTheCheck_CopiesTheSource()
        {
            List<PointF> three = new List<PointF> { new(0, 0), new(10, 0), new(0, 10) };
            // An empty vector, a model whose first two rows are proportional so its determinant is
            // 0, and a fit from only three pairs.
            UTVectorF[] failing =
            {
                new UTVectorF(),
                Images.Vector(1, 2, 0, 2, 4, 0, 0, 0, 1),
                ClsRegWrap.UTCalModel(three, three, 3)
            };
            foreach (UTVectorF model in failing)
            {
                ImgInfo src = Images.Gray(9, 5, Pattern, out byte[] s);
                ImgInfo dst = Images.Gray(9, 5, (x, y) => 255, out byte[] d);

                ClsRegWrap.UTRegByModel(src, dst, model);

                Assert.Equal(s, d);
            }
        }
    }
}
