/*
 * Tests model fitting with one bad pair among eight, and point mapping forward, back and by a
 * given inverse vector. It also tests the subset enumeration of ClsRegWrap.Combination. Expected
 * points come from Map applied to the Known model.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using UTCommonDOTNET;
using Xunit;

namespace UTRegisterWrap.Tests
{
    public class ModelTests
    {
        static readonly double[] Known = { 1.02, 0.03, 5, -0.02, 0.98, -3, 1e-5, 2e-5, 1 };

        /// <summary>
        /// The same perspective formula as ImgRegister.mapPoint, giving expected values computed
        /// apart from ClsRegWrap.
        /// </summary>
        static PointF Map(double[] h, float x, float y)
        {
            double w = h[6] * x + h[7] * y + h[8];
            return new PointF((float)((h[0] * x + h[1] * y + h[2]) / w), (float)((h[3] * x + h[4] * y + h[5]) / w));
        }

        [Fact]
        public void UTCalModel_DropsTheWrongPairAndFitsTheRest()
        {
            // Points spread over about 4000 by 3000 pixels, so the fit is checked at large
            // coordinates.
            List<PointF> inspect = new List<PointF> { new(100, 200), new(3900, 150), new(4000, 2900), new(80, 3000), new(2000, 1500), new(1000, 2500), new(3000, 700), new(2500, 2600) };
            List<PointF> gold = inspect.Select(p => Map(Known, p.X, p.Y)).ToList();
            // Only pair 7 is wrong, moved by (200, -150).
            gold[7] = new PointF(gold[7].X + 200, gold[7].Y - 150);
            // Copies taken before the call let the asserts below check that the input lists are
            // left unchanged.
            List<PointF> inspectCopy = new List<PointF>(inspect), goldCopy = new List<PointF>(gold);

            UTVectorF model = ClsRegWrap.UTCalModel(gold, inspect, 7);

            Assert.Equal(9, model.GetNumElements());
            Assert.Equal(inspectCopy, inspect);
            Assert.Equal(goldCopy, gold);
            for (int i = 0; i < 7; i++)
            {
                Point dst = new Point();
                ClsRegWrap.UTRegPointByModel(Point.Round(inspect[i]), ref dst, model);
                // Each of the seven good pairs must map to within one pixel of its gold point.
                Assert.True(Math.Abs(dst.X - gold[i].X) <= 1 && Math.Abs(dst.Y - gold[i].Y) <= 1, $"pair {i}: {dst} vs {gold[i]}");
            }
        }

        [Fact]
        public void PointByModel_MapsForwardAndBack()
        {
            UTVectorF model = Images.Vector(Known);
            Point src = new Point(1234, 567), dst = new Point(), back = new Point(), shifted = new Point();

            ClsRegWrap.UTRegPointByModel(src, ref dst, model);
            ClsRegWrap.UTRegInversePointByModel(dst, ref back, model);
            // With the translation (100, 50) passed as fourth argument, the result must be dst
            // shifted by exactly that amount.
            ClsRegWrap.UTRegInversePointByModel(dst, ref shifted, model, Images.Vector(1, 0, 100, 0, 1, 50, 0, 0, 1));

            Assert.Equal(Map(Known, 1234, 567).X, dst.X, 0.5);
            Assert.Equal(Map(Known, 1234, 567).Y, dst.Y, 0.5);
            Assert.True(Math.Abs(back.X - src.X) <= 1 && Math.Abs(back.Y - src.Y) <= 1, back.ToString());
            Assert.Equal(new Point(dst.X + 100, dst.Y + 50), shifted);
        }

        [Fact]
        public void Combination_EnumeratesEachAscendingSubsetOnce()
        {
            ClsRegWrap.Combination combination = new ClsRegWrap.Combination(5, 3);
            List<string> seen = new List<string>();
            while (combination.hasMore())
            {
                seen.Add(string.Join(",", combination.getNext()));
            }

            List<string> expected = new List<string>();
            for (int a = 0; a < 5; a++)
                for (int b = a + 1; b < 5; b++)
                    for (int c = b + 1; c < 5; c++)
                        expected.Add($"{a},{b},{c}");
            // Ascending order, for example 0,1,2 then 0,1,3, ten subsets in all for 5 choose 3.
            Assert.Equal(expected, seen);
            Assert.False(combination.hasMore());
        }
    }
}
