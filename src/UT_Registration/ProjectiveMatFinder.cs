using System;
using System.Collections.Generic;
using System.Drawing;

namespace UT_Registration
{
    /// <summary>
    /// 透视变换矩阵求解
    /// </summary>
    public static class ProjectiveMatFinder
    {
        #region 最小二乘求解透视变换
        /// <summary>
        /// Least-squares fit of the 3x3 model h (row by row, h[8] = 1) mapping srcPts[i] to dstPts[i].
        /// With fewer than four pairs, or a singular system, every element is NaN.
        /// </summary>
        public static void RunProjectiveKernel(List<PointF> srcPts, List<PointF> dstPts, ref double[] model)
        {
            model = new double[9];
            double[] hn = null;
            int n = Math.Min(srcPts.Count, dstPts.Count);
            // Both point sets are moved to their centroid and scaled, so that coordinates in the
            // thousands keep the normal equations well conditioned.
            double[] ts = Normalise(srcPts, n);
            double[] td = Normalise(dstPts, n);
            if (n >= 4)
            {
                // Normal equations of the 2n x 8 system, augmented by the right-hand side.
                double[,] a = new double[8, 9];
                for (int i = 0; i < n; i++)
                {
                    double x = (srcPts[i].X - ts[0]) * ts[2], y = (srcPts[i].Y - ts[1]) * ts[2];
                    double X = (dstPts[i].X - td[0]) * td[2], Y = (dstPts[i].Y - td[1]) * td[2];
                    AddRow(a, new double[] { x, y, 1, 0, 0, 0, -x * X, -y * X }, X);
                    AddRow(a, new double[] { 0, 0, 0, x, y, 1, -x * Y, -y * Y }, Y);
                }
                hn = Solve(a);
            }
            if (hn == null)
            {
                for (int i = 0; i < 9; i++)
                {
                    model[i] = double.NaN;
                }
                return;
            }
            // Undo the normalisation: h = Td^-1 * hn * Ts, then scale so that h[8] = 1.
            double[] m = new double[9];
            for (int r = 0; r < 3; r++)
            {
                double p = hn[3 * r], q = hn[3 * r + 1];
                m[3 * r] = p * ts[2];
                m[3 * r + 1] = q * ts[2];
                m[3 * r + 2] = hn[3 * r + 2] - (p * ts[0] + q * ts[1]) * ts[2];
            }
            for (int c = 0; c < 3; c++)
            {
                model[c] = m[c] / td[2] + td[0] * m[6 + c];
                model[3 + c] = m[3 + c] / td[2] + td[1] * m[6 + c];
                model[6 + c] = m[6 + c];
            }
            double h8 = model[8];
            for (int i = 0; i < 9; i++)
            {
                model[i] /= h8;
            }
        }
        #endregion

        #region 辅助方法
        // Centroid x, y and the scale that brings the mean distance from it to sqrt(2).
        private static double[] Normalise(List<PointF> pts, int n)
        {
            double cx = 0, cy = 0, dist = 0;
            for (int i = 0; i < n; i++)
            {
                cx += pts[i].X / (double)n;
                cy += pts[i].Y / (double)n;
            }
            for (int i = 0; i < n; i++)
            {
                dist += Math.Sqrt(Math.Pow(pts[i].X - cx, 2) + Math.Pow(pts[i].Y - cy, 2)) / n;
            }
            return new double[] { cx, cy, Math.Sqrt(2) / dist };
        }

        // Adds row^T row and row^T rhs to the augmented normal equations.
        private static void AddRow(double[,] a, double[] row, double rhs)
        {
            for (int i = 0; i < 8; i++)
            {
                for (int j = 0; j < 8; j++)
                {
                    a[i, j] += row[i] * row[j];
                }
                a[i, 8] += row[i] * rhs;
            }
        }

        // Gaussian elimination with partial pivoting; null when singular. The result has h[8] = 1.
        private static double[] Solve(double[,] a)
        {
            for (int c = 0; c < 8; c++)
            {
                int pivot = c;
                for (int r = c + 1; r < 8; r++)
                {
                    if (Math.Abs(a[r, c]) > Math.Abs(a[pivot, c]))
                        pivot = r;
                }
                // Also false for NaN, as when all points coincide.
                if (!(Math.Abs(a[pivot, c]) > 1e-10))
                    return null;
                for (int j = 0; j < 9; j++)
                {
                    double t = a[c, j];
                    a[c, j] = a[pivot, j];
                    a[pivot, j] = t;
                }
                for (int r = 0; r < 8; r++)
                {
                    if (r == c)
                        continue;
                    double f = a[r, c] / a[c, c];
                    for (int j = c; j < 9; j++)
                    {
                        a[r, j] -= f * a[c, j];
                    }
                }
            }
            double[] h = new double[9];
            for (int i = 0; i < 8; i++)
            {
                h[i] = a[i, 8] / a[i, i];
            }
            h[8] = 1;
            return h;
        }
        #endregion
    }
}
