/*
 * Declares the entry points of the native library "lmjob" and uses two of them in CheckOut.
 * CheckOut creates a float job on its first call, keeps it in LicenseHandle, and passes that same
 * job to every later check out.
 */
using System.Runtime.InteropServices;

namespace Feature
{
    // entry points of the native licence library
    public partial class LicenseManager
    {
        [DllImport("lmjob")]
        protected static extern int IsMax18();
        /// <summary>
        /// Returns a raw pointer to a native job, so callers need an unsafe context to hold or pass
        /// it.
        /// </summary>
        [DllImport("lmjob")]
        unsafe protected static extern sbyte* NewFloatJob();
        [DllImport("lmjob")]
        unsafe protected static extern void DeleteFloatJob(sbyte* job);
        [DllImport("lmjob")]
        unsafe protected static extern void DeleteDoubleJob(sbyte* job);
        [DllImport("lmjob")]
        protected static extern void NativeSetDebug(int enable);
        [DllImport("lmjob")]
        protected static extern int NativeGetDebug();
        [DllImport("lmjob")]
        protected static extern void RestoreDebugLevel();
        [DllImport("lmjob")]
        unsafe protected static extern int CheckOutFeature(sbyte* job, string feature, string version);

        // Check out a feature on the licence job, 0 when checked out
        unsafe public int CheckOut(string feature, string version)
        {
            // The job is created once and reused, so repeated check outs share one native job.
            if (LicenseHandle == null)
            {
                LicenseHandle = LicenseManager.NewFloatJob();
            }
            return LicenseManager.CheckOutFeature(LicenseHandle, feature, version);
        }
    }
}
