using System;
using System.Reflection;

namespace AOLUtils
{
    /// <summary>Shell sorts that carry a companion index array along with the sorted keys.</summary>
    public static class AOLSort
    {
        private static string Check(int iKeys, int iIdx)
        {
            if (iKeys != iIdx)
                return "The arrays to sort differ in length (" + iKeys + ", " + iIdx + ").";
            return "";
        }

        /// <summary>Sorts arrKeys ascending and moves arrIdx in step. Returns "" on success.</summary>
        public static string ShellSortDoubles(ref double[] arrKeys, ref int[] arrIdx)
        {
            string s = Check(arrKeys.Length, arrIdx.Length);
            if (s != "")
                return s + "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
            int n = arrKeys.Length;
            for (int gap = n / 2; gap > 0; gap /= 2)
            {
                for (int i = gap; i < n; i++)
                {
                    double k = arrKeys[i];
                    int x = arrIdx[i];
                    int j = i;
                    while (j >= gap && arrKeys[j - gap] > k)
                    {
                        arrKeys[j] = arrKeys[j - gap];
                        arrIdx[j] = arrIdx[j - gap];
                        j -= gap;
                    }
                    arrKeys[j] = k;
                    arrIdx[j] = x;
                }
            }
            return "";
        }

        /// <summary>Sorts arrKeys ascending and moves arrIdx in step. Returns "" on success.</summary>
        public static string ShellSortInts(ref int[] arrKeys, ref int[] arrIdx)
        {
            string s = Check(arrKeys.Length, arrIdx.Length);
            if (s != "")
                return s + "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
            int n = arrKeys.Length;
            for (int gap = n / 2; gap > 0; gap /= 2)
            {
                for (int i = gap; i < n; i++)
                {
                    int k = arrKeys[i];
                    int x = arrIdx[i];
                    int j = i;
                    while (j >= gap && arrKeys[j - gap] > k)
                    {
                        arrKeys[j] = arrKeys[j - gap];
                        arrIdx[j] = arrIdx[j - gap];
                        j -= gap;
                    }
                    arrKeys[j] = k;
                    arrIdx[j] = x;
                }
            }
            return "";
        }

        /// <summary>Sorts arrKeys ascending with the given comparison and moves arrIdx in step.</summary>
        public static string ShellSortStrings(ref string[] arrKeys, ref int[] arrIdx, StringComparison cmp)
        {
            string s = Check(arrKeys.Length, arrIdx.Length);
            if (s != "")
                return s + "\r\nRoutine=" + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
            int n = arrKeys.Length;
            for (int gap = n / 2; gap > 0; gap /= 2)
            {
                for (int i = gap; i < n; i++)
                {
                    string k = arrKeys[i];
                    int x = arrIdx[i];
                    int j = i;
                    while (j >= gap && string.Compare(arrKeys[j - gap], k, cmp) > 0)
                    {
                        arrKeys[j] = arrKeys[j - gap];
                        arrIdx[j] = arrIdx[j - gap];
                        j -= gap;
                    }
                    arrKeys[j] = k;
                    arrIdx[j] = x;
                }
            }
            return "";
        }
    }
}
