/*
 * Wraps a List<float> that only grows: elements keep the order they were added in and are read
 * back by index, which throws outside 0 to count minus one.
 */
using System.Collections.Generic;

namespace UTCommonDOTNET
{
    /// <summary>
    /// 可增长的float向量
    /// </summary>
    public class UTVectorF
    {
        private List<float> m_elements = new List<float>();

        #region 方法
        public int GetNumElements()
        {
            return m_elements.Count;
        }

        public float GetElement(int i)
        {
            return m_elements[i];
        }

        public void addelement(float value)
        {
            m_elements.Add(value);
        }
        #endregion
    }
}
