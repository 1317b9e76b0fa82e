/*
 * Gives a single in-process busy flag for model runs. ObtainLock never waits: it sets the flag and
 * returns true only if the flag was clear. UnLock clears the flag, and IsBusy reads it.
 */
namespace AOLEngineDLL
{
    public class  ModelRunLock
    {
        public static bool m_InUse;
        public static bool ObtainLock()
        {
            // All three members lock on the same Type object, so the check and the set in
            // ObtainLock happen as one step.
            lock (typeof(ModelRunLock))
            {
                if (m_InUse)
                    return false;
                else
                {
                    m_InUse = true;
                    return true;
                }
            }
        }
        public static void UnLock()
        {
            lock (typeof(ModelRunLock))
            {
                m_InUse = false;
            }
        }
        public static bool IsBusy
        {
            get
            {
                lock (typeof(ModelRunLock))
                {
                    return m_InUse;
                }
            }
        }       
    }
}
