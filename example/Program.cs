/*
 * Builds a synthetic gold image and warps it by a known perspective model to make an inspected
 * image. Seven rectangle corners are mapped through the same model to get matching points, and one
 * deliberately mismatched pair is added. A model is fitted from the pairs and the inspected image
 * is warped back by it. The program prints the distance to the gold before and after, maps one
 * point forward and back, and saves the result.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;

using UTCommonDOTNET;

namespace UTRegisterWrap.Example
{
    // Registers an inspected image back onto its gold image and saves the result.
    public static class Program
    {
        const int W = 320, H = 240;

        public static void Main(string[] args)
        {
            string path = args.Length > 0 ? args[0] : "registered.bmp";

            //1. 金标准图像：灰色背景上的几个矩形；由已知模型生成待检图像
            byte[] gold = NewImage(), inspected = NewImage(), registered = NewImage();
            // Two rectangles, bright (220) on the left half and dark (30) on the right half, on
            // the grey 100 background.
            for (int y = 0; y < H; y++)
                for (int x = 0; x < W; x++)
                    if ((x > 40 && x < 140 && y > 30 && y < 110) || (x > 180 && x < 280 && y > 120 && y < 200))
                        gold[y * W + x] = (byte)(x < 160 ? 220 : 30);
            // Row by row 3x3 model with last element 1: slight scale and shear, a shift of (6, 4)
            // and a small perspective term.
            double[] known = { 0.98, 0.02, 6, -0.015, 1.01, 4, 2e-5, -1e-5, 1 };
            UTVectorF knownUvf = new UTVectorF();
            foreach (double d in known)
                knownUvf.addelement((float)d);
            ClsRegWrap.UTRegByModel(Info(gold), Info(inspected), knownUvf);

            //2. 点对：金标准点与已知模型给出的待检点，外加一个错误点对
            List<PointF> goldPts = new List<PointF>(), inspectPts = new List<PointF>();
            // Corners of both rectangles; the missing fourth corner of the second rectangle is
            // added below with a wrong partner.
            foreach (Point g in new[] { new Point(41, 31), new Point(139, 31), new Point(41, 109), new Point(139, 109), new Point(181, 121), new Point(279, 199), new Point(181, 199) })
            {
                Point i = new Point();
                ClsRegWrap.UTRegPointByModel(g, ref i, knownUvf);
                goldPts.Add(g);
                inspectPts.Add(i);
            }
            goldPts.Add(new PointF(279, 121));
            inspectPts.Add(new PointF(250, 90));

            //3. 拟合模型
            UTVectorF model = ClsRegWrap.UTCalModel(goldPts, inspectPts, 7);
            Console.Write("model:");
            for (int i = 0; i < model.GetNumElements(); i++)
                Console.Write(" " + model.GetElement(i).ToString("G6"));
            Console.WriteLine();

            //4. 配准并比较
            ClsRegWrap.UTRegByModel(Info(inspected), Info(registered), model);
            Console.WriteLine($"mean abs difference to gold: before {MeanDiff(inspected, gold):F2}, after {MeanDiff(registered, gold):F2}");

            //5. 点的正向与逆向配准
            Point src = new Point(100, 80), dst = new Point(), back = new Point();
            ClsRegWrap.UTRegPointByModel(src, ref dst, model);
            ClsRegWrap.UTRegInversePointByModel(dst, ref back, model);
            Console.WriteLine($"point {src} -> {dst} -> {back}");

            //6. 保存
            ClsRegWrap.SaveImage(Info(registered), path);
            Console.WriteLine("saved " + path);
        }

        // A pinned grey (100) image buffer.
        static byte[] NewImage()
        {
            // Pinned so the address taken in Info stays valid while the array is used through it.
            byte[] px = GC.AllocateArray<byte>(W * H, pinned: true);
            Array.Fill(px, (byte)100);
            return px;
        }

        static ImgInfo Info(byte[] px)
        {
            // One byte per pixel with no row padding, so rowpitch equals W.
            return new ImgInfo { bitPerPixel = 8, width = W, height = H, rowpitch = W, pImgMem = Marshal.UnsafeAddrOfPinnedArrayElement(px, 0) };
        }

        static double MeanDiff(byte[] a, byte[] b)
        {
            double sum = 0;
            for (int i = 0; i < a.Length; i++)
                sum += Math.Abs(a[i] - b[i]);
            return sum / a.Length;
        }
    }
}
