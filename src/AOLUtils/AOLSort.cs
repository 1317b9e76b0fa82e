using System;
using System.Reflection;

namespace AOLUtils
{
    /// <summary>Shell sorts that carry a companion index array along with the sorted keys.</summary>
    public static class AOLSort
    {
        private static string Sort<T>(T[] arrKeys, int[] arrIdx, Func<T, T, bool> greater, MethodBase m)
        {
            if (arrKeys.Length != arrIdx.Length)
                return "The arrays to sort differ in length (" + arrKeys.Length + ", " + arrIdx.Length + ")."
                    + "\r\nRoutine=" + m.DeclaringType.Name + "." + m.Name;
            int n = arrKeys.Length;
            for (int gap = n / 2; gap > 0; gap /= 2)
            {
                for (int i = gap; i < n; i++)
                {
                    T k = arrKeys[i];
                    int x = arrIdx[i];
                    int j = i;
                    while (j >= gap && greater(arrKeys[j - gap], k))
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
        public static string ShellSortDoubles(ref double[] arrKeys, ref int[] arrIdx)
        {
            return Sort(arrKeys, arrIdx, (a, b) => a > b, MethodBase.GetCurrentMethod());
        }

        /// <summary>Sorts arrKeys ascending and moves arrIdx in step. Returns "" on success.</summary>
        public static string ShellSortInts(ref int[] arrKeys, ref int[] arrIdx)
        {
            return Sort(arrKeys, arrIdx, (a, b) => a > b, MethodBase.GetCurrentMethod());
        }

        /// <summary>Sorts arrKeys ascending with the given comparison and moves arrIdx in step.</summary>
        public static string ShellSortStrings(ref string[] arrKeys, ref int[] arrIdx, StringComparison cmp)
        {
            return Sort(arrKeys, arrIdx, (a, b) => string.Compare(a, b, cmp) > 0, MethodBase.GetCurrentMethod());
        }
    }
}
