using System;
using System.Collections.Concurrent;

namespace Feature
{
    public static class Program
    {
        // Serve the license pipe until Enter is pressed; "debug" turns the native debug level on
        public static void Main(string[] args)
        {
            LicenseManager licMgr = new LicenseManager();
            if (args.Length > 0 && args[0] == "debug")
            {
                licMgr.SetDebug(1);
            }

            PipeServer server = new PipeServer(licMgr, new ConcurrentDictionary<string, int>());
            server.Start();
            Console.ReadLine();

            server.Dispose();
            licMgr.ReleaseLicense();
            licMgr.ResetNativeState();
        }
    }
}
