using Microsoft.VisualBasic;

namespace AOLUtils
{
    /// <summary>Helpers for the engine's VB collections.</summary>
    public static class CollectionUtils
    {
        /// <summary>Removes every item of the collection (nothing for null).</summary>
        public static void ClearMyCol(Collection col)
        {
            if (col == null)
                return;
            col.Clear();
        }
    }
}
