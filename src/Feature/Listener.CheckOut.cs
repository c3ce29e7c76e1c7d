/*
 * Checks out a feature through the licence manager while holding a lock on it. On success it
 * writes the client's licence file and counts the feature in featureMap; on failure it only logs
 * the code.
 */
using System;
using System.IO;

namespace Feature
{
    public partial class Listener
    {
        // Full check out of internalFeatureName, returns the licence library's code
        protected int DoCheckOut(string internalFeatureName, PipeDataWrap msg, int debug)
        {
            int tid = System.Threading.Thread.CurrentThread.ManagedThreadId;
            int returnValue;

            // The lock also covers the file write and count update, so concurrent callers finish
            // one whole check out before the next begins.
            lock (licMgr)
            {
                returnValue = licMgr.CheckOut(internalFeatureName, msg.version);
                if (returnValue == 0)
                {
                    WriteLicenseFile(msg, internalFeatureName, debug, tid);
                }
                else
                {
                    nlog.Error("Check out of {0} failed: {1}", internalFeatureName, returnValue);
                }
            }
            return returnValue;
        }

        // Write the license file for the client and count the client in
        protected void WriteLicenseFile(PipeDataWrap msg, string internalFeatureName, int debug, int tid)
        {
            // The file has two lines: the internal name and version, then the client's input.
            File.WriteAllText(msg.outputFile, internalFeatureName + " " + msg.version + Environment.NewLine + msg.input + Environment.NewLine);
            // The first check out stores 1; a feature already at 1 goes to 2.
            featureMap.AddOrUpdate(internalFeatureName, 1, (name, count) => count + 1);

            if (debug == 1)
            {
                nlog.Trace("Thread {0} wrote license file {1}", tid, msg.outputFile);
            }
        }
    }
}
