/*
 * Tests the native debug level round trip and when ReleaseLicense has a job to release.
 */
using Feature;
using Xunit;

namespace Tests
{
    public class LicenseManagerTests
    {
        [Fact]
        public void DebugLevelIsSetAndRestored()
        {
            LicenseManager licMgr = new LicenseManager();
            // The level is compared with its starting value, not a fixed one, because it is shared
            // by the whole process.
            int before = licMgr.GetDebug();

            licMgr.SetDebug(1);
            Assert.Equal(1, licMgr.GetDebug());
            Assert.True(licMgr.IsDebugEnabled());

            licMgr.ResetNativeState();
            Assert.Equal(before, licMgr.GetDebug());
        }

        [Fact]
        public void ReleaseLicenseOnlyWhenThereIsAJob()
        {
            LicenseManager licMgr = new LicenseManager();
            Assert.False(licMgr.ReleaseLicense());

            // The first CheckOut creates the job, so the next release finds one.
            Assert.Equal(-134, licMgr.CheckOut("Solver", "1.0"));
            Assert.True(licMgr.ReleaseLicense());
            // The test expects the job to be gone after the first release.
            Assert.False(licMgr.ReleaseLicense());
        }
    }
}
