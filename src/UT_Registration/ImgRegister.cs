using System;

namespace UT_Registration
{
    /// <summary>
    /// 透视变换模型的点映射与检查
    /// </summary>
    public static class ImgRegister
    {
        #region 点映射
        // Maps (x, y) by the model and rounds to the nearest integer.
        public static void findModelDestinateCoordinate(double[] model, int x, int y, ref int dstX, ref int dstY)
        {
            double X, Y;
            mapPoint(model, x, y, out X, out Y);
            dstX = (int)Math.Round(X, MidpointRounding.AwayFromZero);
            dstY = (int)Math.Round(Y, MidpointRounding.AwayFromZero);
        }

        // Maps back by modelInverse when given, else by the inverse of model.
        public static void findModelSourceCoordinate(double[] model, int dstX, int dstY, ref int srcX, ref int srcY, double[] modelInverse)
        {
            findModelDestinateCoordinate(modelInverse ?? inverseModel(model), dstX, dstY, ref srcX, ref srcY);
        }

        // X = (h0 x + h1 y + h2) / w, Y = (h3 x + h4 y + h5) / w, w = h6 x + h7 y + h8.
        internal static void mapPoint(double[] model, double x, double y, out double X, out double Y)
        {
            double w = model[6] * x + model[7] * y + model[8];
            X = (model[0] * x + model[1] * y + model[2]) / w;
            Y = (model[3] * x + model[4] * y + model[5]) / w;
        }
        #endregion

        #region 模型检查与求逆
        // Whether the model can be applied: nine finite elements and a non-zero determinant.
        public static bool checkModel(double[] model)
        {
            if (model == null || model.Length != 9)
                return false;
            foreach (double v in model)
            {
                if (!double.IsFinite(v))
                    return false;
            }
            return determinant(model) != 0;
        }

        // The 3x3 inverse, by the adjugate over the determinant.
        internal static double[] inverseModel(double[] m)
        {
            double det = determinant(m);
            return new double[]
            {
                (m[4] * m[8] - m[5] * m[7]) / det, (m[2] * m[7] - m[1] * m[8]) / det, (m[1] * m[5] - m[2] * m[4]) / det,
                (m[5] * m[6] - m[3] * m[8]) / det, (m[0] * m[8] - m[2] * m[6]) / det, (m[2] * m[3] - m[0] * m[5]) / det,
                (m[3] * m[7] - m[4] * m[6]) / det, (m[1] * m[6] - m[0] * m[7]) / det, (m[0] * m[4] - m[1] * m[3]) / det
            };
        }

        private static double determinant(double[] m)
        {
            return m[0] * (m[4] * m[8] - m[5] * m[7]) - m[1] * (m[3] * m[8] - m[5] * m[6]) + m[2] * (m[3] * m[7] - m[4] * m[6]);
        }
        #endregion
    }
}
