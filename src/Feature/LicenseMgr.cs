/*
 * Runs a named-pipe license service in which PipeServer creates up to 100 Listener objects. Each
 * listener owns one instance of the same pipe and serves one client at a time in a loop of
 * connect, greet, read, respond and disconnect. Each request arrives as a fixed 1325-byte block,
 * which PipeDataWrap.FromBytes splits into five NUL-terminated text fields. All listeners share
 * one LicenseManager and one ConcurrentDictionary of per-feature counts. A check-in lowers a count
 * and calls a native release once the count reaches zero, while any other action either writes a
 * license file for a feature already in the map or runs a full checkout. The release and the
 * reinitialisation before a checkout retry both lock the shared LicenseManager.
 */
using NLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace Feature
{
    // this is managed code
    public partial class LicenseManager
    {
        /// <summary>
        /// Raw native handles, where null means none is held. The release methods test and then
        /// reset the handle, so a second call returns false.
        /// </summary>
        unsafe protected sbyte* LicenseHandle;
        unsafe protected sbyte* SecondaryHandle;
        /// <summary>
        /// Returns true only when the native IsMax18 call returns exactly 1; any other value,
        /// including other non-zero values, gives false.
        /// </summary>
        public bool IsDebugEnabled()
        {
            return LicenseManager.IsMax18() == 1;
        }
        /// <summary>
        /// Passes the held handle to DeleteFloatJob and then clears the field, so the same handle
        /// is never passed twice. Returns false and does nothing when no handle is held.
        /// </summary>
        unsafe public bool ReleaseLicense()
        {
            if (LicenseHandle != null)
            {
                LicenseManager.DeleteFloatJob(LicenseHandle);
                LicenseHandle = null;
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Returns true after passing the held handle to DeleteDoubleJob and clearing it, and false
        /// when none is held. Listener.Check calls it under a lock on this object when a feature's
        /// count drops to zero or below.
        /// </summary>
        unsafe public bool ReleaseSecondary()
        {
            if (LicenseHandle != null)
            {
                LicenseManager.DeleteDoubleJob(LicenseHandle);
                LicenseHandle = null;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Forwards the value unchanged to native code. Listener reads it back through GetDebug
        /// once per request, and only a value of 1 turns on its trace logging.
        /// </summary>
        public void SetDebug(int enable)
        {
            LicenseManager.NativeSetDebug(enable);
        }

        public int GetDebug()
        {
            return LicenseManager.NativeGetDebug();
        }

        public void ResetNativeState()
        {
            LicenseManager.RestoreDebugLevel();
        }


        // Logger
        protected NLog.Logger nlog = NLog.LogManager.GetCurrentClassLogger();
    }

    /// <summary>
    /// Request message received over the license pipe
    /// </summary>
    public struct PipeDataWrap
    {
        public string featureName;
        public string version;
        public string action; // checkout or checkin
        public string input;
        public string outputFile;

        // So client code doesn't need to know the data size
        public static int PipeDataSize = 50 + 10 + 10 + 1000 + 255;

        /// <summary>
        /// The fixed slots sit at byte offsets 0–49 (name), 50–59 (version), 60–69 (action),
        /// 70–1069 (input) and 1070–1324 (output file), 1325 bytes in all. Each slot is decoded
        /// with Encoding.Default and cut at its first NUL. A slot with no NUL makes IndexOf return
        /// -1, so Remove throws ArgumentOutOfRangeException, which Check catches and logs.
        /// </summary>
        public static PipeDataWrap FromBytes(byte[] inBuffer)
        {
            // Check the size to avoid memory overflow
            if (inBuffer.Length != PipeDataSize)
            {
                throw new ArgumentException();
            }

            string fName;
            string fVersion;
            string fAction;
            string fInput;
            string fOutputFile;

            int sIndex;

            // all instances of PipeData will have this data size
            PipeDataWrap data = new PipeDataWrap();

            // For example, a name slot holding the bytes A, B, C followed by NULs gives IndexOf 3,
            // and Remove(3) keeps "ABC". An empty name (NUL at offset 0) gives an empty string.
            fName = System.Text.Encoding.Default.GetString(inBuffer, 0, 50);
            sIndex = fName.IndexOf("\0");
            data.featureName = fName.Remove(sIndex);

            fVersion = System.Text.Encoding.Default.GetString(inBuffer, 50, 10);
            sIndex = fVersion.IndexOf("\0");
            data.version = fVersion.Remove(sIndex);

            fAction = System.Text.Encoding.Default.GetString(inBuffer, 60, 10);
            sIndex = fAction.IndexOf("\0");
            data.action = fAction.Remove(sIndex);

            // the first 70 bytes contain the above: featureName + version + action
            fInput = System.Text.Encoding.Default.GetString(inBuffer, 70, 1000);
            sIndex = fInput.IndexOf("\0");
            data.input = fInput.Remove(sIndex);

            fOutputFile = System.Text.Encoding.Default.GetString(inBuffer, 1070, 255);
            sIndex = fOutputFile.IndexOf("\0");
            data.outputFile = fOutputFile.Remove(sIndex);

            return data;
        }
    }

    public partial class Listener : IDisposable
    {
        /// <summary>
        /// Shared with every other Listener and with the owner. Keys are internal feature names and
        /// values are outstanding check-out counts.
        /// </summary>
        protected ConcurrentDictionary<string, int> featureMap;
        protected LicenseManager licMgr;
        /// <summary>
        /// A single instance of the shared pipe, which Check reuses for every client by
        /// disconnecting and starting a new wait.
        /// </summary>
        protected NamedPipeServerStream pipeServer;

        /// <summary>
        /// Set by Dispose and read only by OnConnected.
        /// </summary>
        protected bool disposeFlag;
        protected NLog.Logger nlog;

        public Listener(LicenseManager licMgr_, ConcurrentDictionary<string, int> featureMap_)
        {
            disposeFlag = false;
            nlog = NLog.LogManager.GetCurrentClassLogger();

            featureMap = featureMap_;
            licMgr = licMgr_;
            // Up to 128 server instances may share the name, which covers PipeServer's 100
            // listeners. Message mode is used only on Windows NT platforms and byte mode
            // elsewhere. The Asynchronous option lets BeginWaitForConnection run on a callback.
            // Because Start is called here, a listener begins accepting as soon as it is
            // constructed.
            pipeServer = new NamedPipeServerStream("LorvotorLicenseServer", PipeDirection.InOut, 128, Environment.OSVersion.Platform == PlatformID.Win32NT ? PipeTransmissionMode.Message : PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            Start();
        }

        /// <summary>
        /// Only sets the flag. A pending wait still completes into OnConnected, which then returns
        /// without serving the client or starting a new wait, so this listener's loop ends.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                disposeFlag = true;
            }
        }
        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        //  Start the pipe server
        protected void Start()
        {
            nlog.Info("Started pipe server");

            try
            {
                // OnConnected runs on a thread-pool thread when a client connects. The pipe is
                // passed as state, but the callback uses the field instead.
                pipeServer.BeginWaitForConnection(new AsyncCallback(OnConnected), pipeServer);
            }
            catch (System.IO.IOException ex)
            {
                nlog.Error(ex, "Error starting pipe server");
                MessageBox.Show("Exception: " + ex.Message);

                // After a failure, the instance is disconnected and the wait is tried once more.
                // An exception from this second attempt is not caught here and propagates out of
                // Start, and so out of the constructor.
                pipeServer.Disconnect();
                pipeServer.BeginWaitForConnection(new AsyncCallback(OnConnected), pipeServer);
            }
        }

        // Called when a client connects with a request
        // OnConnected calls Check()
        protected void OnConnected(IAsyncResult iar)
        {
            if (!disposeFlag)
            {
                nlog.Trace("Pipe connection request");
                pipeServer.EndWaitForConnection(iar);
                Check();
            }
        }

        /// <summary>
        /// For each client, the server writes "hello" and reads one request block. It answers
        /// "bingo" after processing, or "huh?" if the read returned anything other than 1325 bytes.
        /// A failed send is logged and processing continues, while anything else thrown is logged
        /// as "Error in Check". The finally block always disconnects and waits again, so the
        /// listener keeps serving whatever happened.
        /// </summary>
        protected void Check()
        {
            int tid = System.Threading.Thread.CurrentThread.ManagedThreadId;
            string internalFeatureName = ""; // and version number
            PipeDataWrap msg;
            byte[] response;
            int debug;

            // Read once per request, so every trace switch below follows the same value.
            debug = licMgr.GetDebug();
            try
            {
                // say hello first
                try
                {
                    response = Encoding.Default.GetBytes("hello");
                    pipeServer.Write(response, 0, response.Length);
                }
                catch (Exception ex)
                {
                    nlog.Error(ex, "Error sending hello message");
                }

                if (debug == 1)
                {
                    nlog.Trace("Sent the hello message");
                }
                // then reads the request
                byte[] reqBytes = new byte[PipeDataWrap.PipeDataSize];

                // A single Read call. In byte mode, a request split across several writes may
                // return fewer bytes and get the error reply.
                int numBytes = pipeServer.Read(reqBytes, 0, PipeDataWrap.PipeDataSize);

                if (numBytes == PipeDataWrap.PipeDataSize)
                {
                    msg = PipeDataWrap.FromBytes(reqBytes);

                    string featureName = msg.featureName;
                    // Every featureMap lookup below uses the mapped name, so a client-side alias
                    // and its internal name share one count.
                    internalFeatureName = mapFeatures(featureName);

                    if (debug == 1)
                    {
                        nlog.Trace("Received message: {0}, {1}, {2}, {3}", featureName, msg.action, msg.version, internalFeatureName);
                    }

                    // Only the exact, case-sensitive action "CheckIn" releases a license; any
                    // other action, including an empty one, goes to the check-out branch.
                    if (string.Compare(msg.action, "CheckIn") == 0)
                    {
                        // We are asked to release a license.
                        if (featureMap.ContainsKey(internalFeatureName))
                        {
                            // For example, a count of 2 becomes 1 and the entry stays, while a
                            // count of 1 becomes 0, so the entry is removed and the native release
                            // runs. A name that is not in the map is ignored.
                            var theCount = featureMap[internalFeatureName];
                            // Decrease the count
                            theCount--;
                            featureMap[internalFeatureName] = theCount;

                            // If theCount is zero then remove the feature
                            if (featureMap[internalFeatureName] <= 0)
                            {
                                int value;
                                featureMap.TryRemove(internalFeatureName, out value);

                                // Locking the shared manager keeps native calls from different
                                // listener threads from running at the same time.
                                lock (licMgr)
                                {
                                    licMgr.ReleaseSecondary();
                                    nlog.Info("Checked in {0}", internalFeatureName);
                                }
                            }
                        }
                    }
                    else
                    {
                        // A feature already in the map only gets its license file written;
                        // otherwise CheckOut performs the full checkout.
                        bool alreadyThere = featureMap.ContainsKey(internalFeatureName);

                        if (alreadyThere)
                        {
                            nlog.Trace("Already checked out by Flex.Net so write license file");
                            WriteLicenseFile(msg, internalFeatureName, debug, tid);
                        }
                        else
                        {
                            nlog.Trace("Need to do a full check out.  {0} features are checked out", featureMap.Count);
                            CheckOut(internalFeatureName, msg, debug, tid);
                        }
                    }

                    if (debug == 1)
                    {
                        nlog.Trace("Send response after completing check");
                    }

                    try
                    {
                        response = Encoding.Default.GetBytes("bingo");
                        pipeServer.Write(response, 0, response.Length);
                    }
                    catch (Exception ex)
                    {
                        nlog.Error(ex, "Error sending response");
                    }

                    try
                    {
                        // Blocks until the client has read "bingo", so the Disconnect in the
                        // finally block does not discard unread data. If the client disconnects
                        // early, this throws, and the exception is only logged.
                        pipeServer.WaitForPipeDrain();
                    }
                    catch (Exception ex)
                    {
                        // If the client disconnects early (for example in a Python task) then this can throw an exception
                        // which is not a problem
                        nlog.Error(ex, "Error disconnecting and going back to waiting, will try again");
                    }
                }
                else
                {
                    if (debug == 1)
                    {
                        nlog.Trace("Send error response");
                    }

                    // send error response
                    try
                    {
                        response = Encoding.Default.GetBytes("huh?");
                        pipeServer.Write(response, 0, response.Length);
                    }
                    catch (Exception ex)
                    {
                        nlog.Error(ex, "Error sending error response to client");
                    }
                }
            }
            catch (Exception ex)
            {
                nlog.Error(ex, "Error in Check");
            }
            finally
            {
                // wait for client to disconnect
                pipeServer.Disconnect();

                // wait for another client connect requests
                pipeServer.BeginWaitForConnection(new AsyncCallback(OnConnected), pipeServer);
            }

        }

        // Check out a license of internalFeatureName
        protected void CheckOut(string internalFeatureName, PipeDataWrap msg, int debug, int threadID)
        {
            // The result of DoCheckOut is only compared with -134. That value leads to one retry
            // after IsDebugEnabled is called under the lock with its result discarded, and the
            // retry's own result is ignored.
            int returnValue = DoCheckOut(internalFeatureName, msg, debug);

            if (returnValue == -134)
            {
                if (debug == 1)
                {
                    nlog.Warn("Reinitialise lm_job and try checking out again");
                }


                lock (licMgr)
                {
                    // not connected to a licence server - reintialise in case server goes up again
                    licMgr.IsDebugEnabled();
                }

                DoCheckOut(internalFeatureName, msg, debug);
            }
        }

        /// <summary>
        /// Uses an exact, case-sensitive comparison. One alias is rewritten to its internal name,
        /// and every other name, including empty, is returned unchanged.
        /// </summary>
        protected string mapFeatures(string featureName)
        {
            // we have two names for the same thing
            if (string.Compare(featureName, "MotorsportsLibrary") == 0)
            {
                return "VDLMotorsportsLibrary";
            }

            return featureName;
        }
    }

    /// <summary>
    /// Top level class
    /// </summary>
    public class PipeServer : IDisposable
    {
        protected LicenseManager licMgr;
        protected ConcurrentDictionary<string, int> featureMap;
        /// <summary>
        /// Every listener created is kept here so Dispose can reach it, and entries are never
        /// removed.
        /// </summary>
        protected List<Listener> servers = new List<Listener>();
        /// <summary>
        /// 100 stays within the 128-instance limit each listener passes when it opens its pipe.
        /// </summary>
        protected int maxServers = 100;

        public PipeServer(LicenseManager licMgr_, ConcurrentDictionary<string, int> featureMap_)
        {
            licMgr = licMgr_;
            featureMap = featureMap_;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposing only sets each listener's flag. A listener stops after its next
                // incoming connection rather than at once.
                CleanServers(true);
            }
        }

        // Implement IDisposable.
        // Do not make this method virtual.
        // A derived class should not be able to override this method.
        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }


        // Initialise and start each pipe server instance
        public void Start()
        {
            int i;
            // Calling Start a second time adds nothing, because NewServerInstance stops once the
            // list holds maxServers entries.
            for (i = 0; i < maxServers; i++)
            {
                NewServerInstance();
            }
        }

        protected void NewServerInstance()
        {
            if (servers.Count < maxServers)
            {
                Listener listener = new Listener(licMgr, featureMap);
                servers.Add(listener);
            }
        }


        /// <summary>
        /// Passing false does nothing.
        /// </summary>
        protected void CleanServers(bool disposeAll)
        {
            if (disposeAll)
            {
                // dispose of all the servers
                foreach (Listener e in servers)
                {
                    e.Dispose();
                }
            }
        }
    }
}
