/*
 * Computes a perspective registration model from two matched point lists, then uses that model to
 * warp images and to map single points forward or back. Public methods pass the model as a
 * UTVectorF, and each one converts it to a double array before calling the registration and warp
 * routines. UTCalModel produces the vector that UTRegByModel, UTRegPointByModel and
 * UTRegInversePointByModel take in. The nested Combination class lists index subsets in
 * lexicographic order for the exhaustive search branch.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using UT_Registration;
using UTCommonDOTNET;

namespace UTRegisterWrap
{
    /// <summary>
    /// Holds only static methods plus the nested Combination type, so no state is shared between
    /// calls.
    /// </summary>
    public class ClsRegWrap
    {
        #region 匹配类采用的方法

        /// <summary>
        /// 计算两组点的透视变换矩阵
        /// </summary>
        /// <param name="goldPtsList">第一个点列表</param>
        /// <param name="inspectPtsList">第二个点列表</param>
        /// <param name="nMinRegPtsNum">最少需要特征点数</param>
        /// <returns>返回找到的透视变换矩阵</returns>
        public static UTVectorF UTCalModel(
            List<PointF> goldPtsList,            
            List<PointF> inspectPtsList,
            int nMinRegPtsNum)
        {
            List<PointF> goldPts, inspectPts;
            // Starts as nine zeros, the size of a 3x3 perspective matrix; either search branch
            // replaces it with a fitted model.
            double[] model = new double[9];
            double minDis = double.MaxValue;
            double allDistance = 0;   //全部误差之和
            bool isExhaustive = false;    //是否使用穷举法搜索

            if (isExhaustive)
            {
                #region 穷举法搜索透视变换最佳模型参数
                // The subset search works on index lists, so each chosen subset can pick matching
                // entries from both point lists at the same positions.
                int[] num = new int[goldPtsList.Count];
                for (int i = 0; i < num.Length; i++)
                {
                    num[i] = i;
                }
                // With 6 points and nMinRegPtsNum 4 this yields C(6,4) = 15 subsets, and each
                // subset gets its own model fit.
                Combination combination = new Combination(num.Length, nMinRegPtsNum);
                //所有需要的点对的结果
                List<List<int>> ListAllDesiredPairSets = new List<List<int>>();
                while (combination.hasMore())
                {
                    List<int> temp = new List<int>();
                    // getNext returns the same array every time, so its values are copied into a
                    // new list before the next call overwrites them.
                    long[] result = combination.getNext();
                    for (int n = 0; n < result.Length; n++)
                    {
                        temp.Add(num[result[n]]);
                    }
                    ListAllDesiredPairSets.Add(temp);
                }

                double[] tempModel = null;   //最最小模型参数
                foreach (List<int> item in ListAllDesiredPairSets)
                {
                    allDistance = 0;
                    goldPts = new List<PointF>();
                    inspectPts = new List<PointF>();
                    for (int j = 0; j < item.Count; j++)
                    {
                        goldPts.Add(goldPtsList[item[j]]);
                        inspectPts.Add(inspectPtsList[item[j]]);
                    }
                    // The argument order fits a model that maps inspect coordinates onto gold
                    // coordinates, which the distance check below relies on.
                    ProjectiveMatFinder.RunProjectiveKernel(inspectPts, goldPts, ref tempModel);
                    for (int i = 0; i < nMinRegPtsNum; i++)
                    {
                        int modelX = 0;
                        int modelY = 0;
                        // Inspect coordinates are truncated to int before mapping, and the mapped
                        // point comes back as ints, so the residual includes rounding.
                        ImgRegister.findModelDestinateCoordinate(tempModel,(int)inspectPts[i].X,(int)inspectPts[i].Y,ref modelX,ref modelY);
                        allDistance += Math.Sqrt(Math.Pow(goldPts[i].X - modelX, 2) + Math.Pow(goldPts[i].Y - modelY, 2));
                    }
                    // Keeps the subset whose summed Euclidean residual is smallest; ties keep the
                    // earlier subset.
                    if (allDistance < minDis)
                    {
                        minDis = allDistance;
                        model = tempModel;
                    }
                }
                #endregion
            }
            else
            {
                #region  迭代法搜索透视变换最佳模型参数
                // Works on copies so that removing points here leaves the caller's lists
                // unchanged.
                goldPts = new List<PointF>(goldPtsList);
                inspectPts = new List<PointF>(inspectPtsList);
                // Backward elimination: each pass removes the one point pair whose absence gives
                // the best fit. With 6 pairs and a minimum of 4, the first pass tries 6 fits of 5
                // pairs and the second tries 5 fits of 4 pairs, after which the loop stops. If the
                // lists already hold no more than the minimum, no point is removed.
                while (inspectPts.Count > nMinRegPtsNum)
                {
                    minDis = double.MaxValue;
                    int tempRemIndex = 0;
                    for (int i = 0; i < inspectPts.Count; i++)
                    {
                        allDistance = 0;
                        // Fresh copies per candidate keep every trial removal independent of the
                        // others.
                        List<PointF> tempGoldPts = new List<PointF>(goldPts);
                        List<PointF> tempInspectPts = new List<PointF>(inspectPts);
                        tempGoldPts.RemoveAt(i);
                        tempInspectPts.RemoveAt(i);
                        double[] tempModel = null;
                        // Fits the model on the remaining pairs only, so the removed pair does not
                        // affect the score that follows.
                        ProjectiveMatFinder.RunProjectiveKernel(tempInspectPts, tempGoldPts, ref tempModel);
                        //求此误差之和
                        for (int j = 0; j < tempGoldPts.Count; j++)
                        {
                            int modelX = 0;
                            int modelY = 0;
                            // The residual is measured on the same pairs that were used for the
                            // fit.
                            ImgRegister.findModelDestinateCoordinate(tempModel, (int)tempInspectPts[j].X, (int)tempInspectPts[j].Y, ref modelX, ref modelY);
                            allDistance += Math.Sqrt(Math.Pow(tempGoldPts[j].X - modelX, 2) + Math.Pow(tempGoldPts[j].Y - modelY, 2));
                        }
                        // Strict less-than keeps the lowest index among equal scores; tempRemIndex
                        // stays 0 if no score is lower than MaxValue.
                        if (allDistance < minDis)
                        {
                            minDis = allDistance;
                            tempRemIndex = i;
                        }
                    }
                    // Both lists drop the same index, which keeps gold and inspect points paired.
                    goldPts.RemoveAt(tempRemIndex);
                    inspectPts.RemoveAt(tempRemIndex);
                }
                //求最优模型参数
                ProjectiveMatFinder.RunProjectiveKernel(inspectPts, goldPts, ref model);
                #endregion
            }
            // Converts the double model to a float vector, so precision drops to float.
            return Switch_UTVectorF_doubleArray(model);
        }

        /// <summary>
        /// 保存图像
        /// </summary>
        /// <param name="SrcInfo">图像源</param>
        /// <param name="sPath">保存路径</param>
        public static void SaveImage(UTCommonDOTNET.ImgInfo SrcInfo, String sPath)
        {
            // The image is built from SrcInfo, saved to sPath and then disposed, even when the save fails.
            UTImg.UTImage img = new UTImg.UTImage();
            try
            {
                // Fills the image object from the ImgInfo description before saving it.
                img.FromImgInfo(SrcInfo);
                img.Save(sPath);
            }
            finally
            {
                img.Dispose();
            }
        }
        #endregion


        #region 复制ROIImgInfo对象去掉Original属性
        //只复制图像和ROI属性
        private static UTCommonDOTNET.ImgInfo CopyROIInfo(
            UTCommonDOTNET.ImgInfo SrcInfo)
        {
            // The copy holds the same pixel memory pointer as the source instead of duplicating
            // the pixels, and its bROI is false. Width and height come from GetWidth and
            // GetHeight.
            UTCommonDOTNET.ImgInfo imgInfo = new UTCommonDOTNET.ImgInfo();
            imgInfo.bitPerPixel = SrcInfo.bitPerPixel;
            imgInfo.width = SrcInfo.GetWidth();
            imgInfo.height = SrcInfo.GetHeight();
            imgInfo.pImgMem = SrcInfo.GetImagePtr();
            imgInfo.rowpitch = SrcInfo.rowpitch;
            imgInfo.bROI = false;
            return imgInfo;
        }

        #endregion


        #region 格式转换


        /// <summary>
        /// An empty vector gives null rather than a zero-length array, so callers receive null when
        /// no model elements exist.
        /// </summary>
        private static double[] Switch_UTVectorF_doubleArray(
            UTVectorF uvf)
        {
            double [] modelDouble ;
            if (uvf.GetNumElements() != 0)
            {
                modelDouble = new double[uvf.GetNumElements()];
                for (int i = 0; i < uvf.GetNumElements(); i++)
                {
                    modelDouble[i] = uvf.GetElement(i);

                }
            }
            else
            {
                modelDouble = null;
            }
            return modelDouble;
        }

        /// <summary>
        /// Each double is narrowed to float as it is appended, keeping the element order.
        /// </summary>
        private static UTVectorF Switch_UTVectorF_doubleArray(
            double[] doubleArray)
        {
            UTVectorF uvFWrap = new UTVectorF();
            for (int i = 0; i < doubleArray.Length; i++)
            {
                uvFWrap.addelement((float)doubleArray[i]);
            }
            return uvFWrap;

        }
        #endregion

        #region 配准图像方法

        // 配准图像,其中dstOrigin默认参数为null时全图配准，否则将配准图像按照srcOrigin和dstRoisize参数（ROI）
        public static unsafe void UTRegByModel(
            UTCommonDOTNET.ImgInfo srcInfo,
            UTCommonDOTNET.ImgInfo dstInfo,
            UTVectorF modelUvf,
            UTCommonDOTNET.UTPoint dstOrigin = null,
            bool isUseModelCheck = true,
            double[] modelInverse = null,
            int n32InterpolationBits = 0)
        {
            // Warping and point mapping work on these plain copies; the failed-check branch below
            // copies from the original srcInfo and dstInfo instead.
            UTCommonDOTNET.ImgInfo si = ClsRegWrap.CopyROIInfo(srcInfo);
            UTCommonDOTNET.ImgInfo di = ClsRegWrap.CopyROIInfo(dstInfo);
            double[] model = ClsRegWrap.Switch_UTVectorF_doubleArray(modelUvf);
            // The check result is ignored when isUseModelCheck is false, so the warp then runs
            // even for a model that fails the check.
            bool IsModelCheckPass = ImgRegister.checkModel(model);
             if (IsModelCheckPass || !isUseModelCheck)
             {
                 // Without an origin, the two-image overload warps the full source into the
                 // destination.
                 if (dstOrigin == null)
              {
                  //原有函数，只能处理目的图像和原始图像大小相同的情况，dstOrigin原意是希望配准后的图像能和
                  //原始图像进行比较，可是无法处理坐标超出目的图像区域问题
                  IppCls.IppFunction.UTWarpPerspective(si, di, model,n32InterpolationBits);
              }
                 else
                 {
                     //可以将原始图像配准到一个图像的特定区域中
                     //输出图像大小度可以指定，目标区域大小自动根据坐标确定
                     byte* pDstMem = (byte*)di.pImgMem;
                     // Moves the base pointer back by dstOrigin.y rows and dstOrigin.x pixels, so
                     // destination coordinate (x, y) lands on the first byte of di. For origin
                     // (10, 5), a rowpitch of 1000 and 8 bits per pixel, the offset is -5*1000 -
                     // 10*8/8 = -5010.
                     long offsetPtr = -(long)dstOrigin.y * di.rowpitch - (long)dstOrigin.x * di.bitPerPixel / 8;
                     pDstMem += offsetPtr;

                     //仅支持4位和8位插值，其余按0处理
                     int interpolationBits = (n32InterpolationBits == 4 || n32InterpolationBits == 8) ? n32InterpolationBits : 0;

                     // The source rectangle covers the whole source, while the destination
                     // rectangle starts at dstOrigin with di's size. This matches the shifted
                     // pointer, so only that window of warped coordinates is written.
                     IppCls.IppFunction.UTWarpPerspective(
                         si.pImgMem,
                         (System.IntPtr)pDstMem,
                         si.width,
                         si.height,
                         si.rowpitch,
                         di.rowpitch,
                         new Rectangle(0, 0, si.width, si.height),
                         new Rectangle((int)dstOrigin.x, (int)dstOrigin.y, di.width, di.height),
                         model,
                         si.bitPerPixel,
                         interpolationBits);
                 }
             }
             else   //模型验证不通过拷贝原始图像到目的图像
             {
                 // When the model is rejected, the destination receives a plain copy of the source
                 // image.
                 UTImgProc.ImgOper8.ImgCopy(srcInfo, dstInfo);
             }
        }


        #endregion
        #region 配准点方法
        /// <summary>
        /// 配准点函数
        /// </summary>
        /// <param name="src">图像1匹配点</param>
        /// <param name="dst">图像2匹配点</param>
        /// <param name="modelUvf">匹配模型参数</param>
        /// <returns></returns>
        public static void UTRegPointByModel(System.Drawing.Point src,ref System.Drawing.Point dst,UTVectorF modelUvf)
        {
            // The point is mapped with the same forward model that the image warp uses.
            double[] model = ClsRegWrap.Switch_UTVectorF_doubleArray(modelUvf);
            int x = 0;
            int y = 0;
            // Results come back as ints, so mapped coordinates are rounded or truncated by the
            // registration routine.
            ImgRegister.findModelDestinateCoordinate(model, src.X, src.Y, ref x, ref y);
            dst.X = x;
            dst.Y = y;
        }

        /// <summary>
        /// 逆向配准点函数
        /// </summary>
        /// <param name="src">图像1匹配点</param>
        /// <param name="dst">图像2匹配点</param>
        /// <param name="modelUvf">匹配模型参数</param>
        /// <returns></returns>
        public static void UTRegInversePointByModel(System.Drawing.Point dst, ref System.Drawing.Point src, UTVectorF modelUvf,UTVectorF modelInverseUvf = null)
        {
            // modelInverse stays null when no inverse vector is given, and that null is passed on
            // to findModelSourceCoordinate.
            double[] model = ClsRegWrap.Switch_UTVectorF_doubleArray(modelUvf);
            double[] modelInverse=null;
            if (modelInverseUvf!=null)
            {
                 modelInverse = ClsRegWrap.Switch_UTVectorF_doubleArray(modelInverseUvf);
            }       
            int x = 0;
            int y = 0;
            // Maps a destination point back into source coordinates; the result replaces src
            // through the ref parameter.
            ImgRegister.findModelSourceCoordinate(model,dst.X,dst.Y,ref x,ref y,modelInverse);
            src.X = x;
            src.Y = y;
        }

        #endregion
        #region 穷举法相关类   把所有可能配对找出来的类
        /// <summary>
        /// Enumerates every k-element subset of the indices 0..n-1 in lexicographic order. LeftNum
        /// counts down from the total number of subsets, and hasMore should be checked before each
        /// getNext.
        /// </summary>
        public class Combination
        {
            private long m_listNum = 0;//点对的数目
            private long m_pairSize = 0;//需要配对的数目
            private long m_combinationNum = 0;//总共的配对数目
            private long m_leftNum = 0;//剩余的配对数目
            private long[] sString;//用于存放临时索引序列，直接转换成所需要的点对序列
            //点对数目
            public long listNum
            {
                get
                {
                    return m_listNum;
                }
                set
                {
                    m_listNum = value;
                }
            }
            //需要配对的数目
            public long PairSize
            {
                get
                {
                    return m_pairSize;
                }
                set
                {
                    // Relies on listNum being set first; a pair size larger than listNum falls
                    // back to 1.
                    if (value <= listNum)
                        m_pairSize = value;
                    else
                        m_pairSize = 1;
                }
            }
            //总共的配对数目
            public long combinationNum
            {
                get
                {
                    return m_combinationNum;
                }
                set
                {
                    m_combinationNum = value;
                }
            }
            //剩余的配对数目
            public long LeftNum
            {
                get
                {
                    return m_leftNum;
                }
                set
                {
                    m_leftNum = value;
                }
            }
            /// <summary>
            /// Returns a double, so large n loses precision but does not overflow a long;
            /// factorial(0) is 1.
            /// </summary>
            public double factorial(long n)
            {
                double iRet = 1;
                for (long i = n; i >= 1; i--)
                {
                    iRet = iRet * i;
                }
                return iRet;
            }
            //传入点对个数和需要配对的个数的构造函数
            public Combination(long listNum, long pairSize)
            {
                // listNum must be assigned before PairSize, because the PairSize setter compares
                // against it.
                this.listNum = listNum;
                PairSize = pairSize;
                // index becomes n!/k!, the product from n down to k+1. For n=5 and k=3 it is 5*4 =
                // 20, and dividing by (5-3)! = 2 gives 10 = C(5,3). When n equals k, index stays 1
                // and the count is 1.
                long index = 1;
                //如果点对数量比需要配对的个数多
                if ((this.listNum - PairSize) > 0)
                {
                    index = this.listNum;
                }
                //重这个点对的中个数中挑出pairSize个来，求有多少种配对方式，其实行列式展开：
                //((A - 1) - 1) ... -1 需要把每个行列式的第一个节点也要算上所以这里+1
                for (int i = 1; i < (this.listNum - PairSize); i++)
                {
                    index = index * (this.listNum - i);
                }
                //除去重复的
                combinationNum = (long)(index / factorial(this.listNum - PairSize));

                // The countdown starts at the full total, which getNext uses to detect its first
                // call.
                LeftNum = combinationNum;

                // One slot per chosen index, starting as 0..k-1, which is the first subset.
                sString = new long[PairSize];
                reset(ref sString);
            }
            //判断还有没有剩余的点对
            public bool hasMore()
            {
                // True until getNext has been called combinationNum times.
                if (LeftNum != 0)
                    return true;
                return false;
            }
            //将sString初始化为从0开始升序排列
            public void reset(ref long[] sString)
            {
                // Writes 0, 1, ..., k-1 in place, the smallest subset in lexicographic order.
                for (long i = 0; i < sString.Length; i++)
                {
                    sString[i] = i;
                }
            }
#region 
            /// <summary>
            /// 用sString数组中索引值为i其中0<=i<=(PairSize-1)存储idx(它从到listNum循环到listNum-PairSize+i返回时idx为listNum-PairSize+i，
            /// 即i前面的数总是比i+1小，因为总共有listNum各数，其中前面Pair-i个数已经被固定了所以i后面的个数是PairSize-(i+1)个，
            /// 显然后面的数应尽可能小需要从idx开始,然后同理对索引值比i大小的数进行赋值
            /// </summary>
            /// <returns></returns>
#endregion
            public long[] getNext()
            {
                // Scanning starts from the last position, the one that changes fastest.
                long i = PairSize - 1;
                // On the first call the initial sequence is returned unchanged, so that subset is
                // counted too.
                if (LeftNum == combinationNum)
                {
                    LeftNum--;
                    return sString;
                }
                while (sString[i] == listNum - PairSize + i) i--;
                // Increments the rightmost position that is still below its maximum n-k+i, then
                // resets the later positions to consecutive values. For n=5 and k=3 the sequence
                // runs [0,1,2], [0,1,3], [0,1,4], [0,2,3], and so on.
                sString[i]++;
                for (long j = i + 1; j < PairSize; j++)
                    sString[j] = sString[i] + j - i;

                LeftNum--;

                return sString;
            }
        }
        #endregion
    }
}
