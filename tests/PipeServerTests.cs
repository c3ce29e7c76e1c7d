/*
 * Drives a running PipeServer through its named pipe and checks the reply, the licence file and
 * the shared feature counts. One fixture server serves the whole test class. Each test builds a
 * fixed-size request, sends it and reads the reply until the server closes the pipe.
 * PipeDataWrapTests checks the same byte layout directly.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Pipes;
using System.Text;
using Feature;
using Xunit;

// the pipe tests share one server, and the native debug level is one per process
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Starts one server before the first test and disposes it after the last. The tests read and
    /// seed its feature map.
    /// </summary>
    public class PipeServerFixture : IDisposable
    {
        public ConcurrentDictionary<string, int> FeatureMap = new ConcurrentDictionary<string, int>();
        public PipeServer Server;

        public PipeServerFixture()
        {
            Server = new PipeServer(new LicenseManager(), FeatureMap);
            Server.Start();
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }

    public class PipeServerTests : IClassFixture<PipeServerFixture>
    {
        private readonly ConcurrentDictionary<string, int> featureMap;

        public PipeServerTests(PipeServerFixture fixture)
        {
            featureMap = fixture.FeatureMap;
        }

        /// <summary>
        /// Each field gets a fixed slot in this order: feature 50 bytes at offset 0, version 10 at
        /// 50, action 10 at 60, input 1000 at 70, output file 255 at 1070. Unused bytes stay zero.
        /// </summary>
        public static byte[] Request(params string[] fields)
        {
            int[] sizes = { 50, 10, 10, 1000, 255 };
            byte[] data = new byte[PipeDataWrap.PipeDataSize];
            for (int i = 0, offset = 0; i < sizes.Length; offset += sizes[i++])
            {
                Encoding.Default.GetBytes(fields[i], 0, fields[i].Length, data, offset);
            }
            return data;
        }

        // Sends a request and returns everything the server answers
        private static string Ask(byte[] request)
        {
            using (NamedPipeClientStream client = new NamedPipeClientStream(".", "LorvotorLicenseServer"))
            {
                client.Connect(10000);
                client.Write(request, 0, request.Length);
                // ReadToEnd returns once the server closes its end, so the whole reply is read.
                return new StreamReader(client, Encoding.Default).ReadToEnd();
            }
        }

        [Fact]
        public void HeldFeatureGetsLicenseFileUnderItsInternalName()
        {
            string file = Path.GetTempFileName();
            // Seeding the count at 1 lets the check out be seen raising it to 2.
            featureMap["VDLMotorsportsLibrary"] = 1;

            // The request uses the public name, but the file and map use the prefixed internal
            // name.
            Assert.Equal("hellobingo", Ask(Request("MotorsportsLibrary", "2.1", "CheckOut", "client data", file)));

            Assert.Equal(new[] { "VDLMotorsportsLibrary 2.1", "client data" }, File.ReadAllLines(file));
            Assert.Equal(2, featureMap["VDLMotorsportsLibrary"]);
        }

        [Fact]
        public void RefusedCheckOutWritesNothing()
        {
            // Unlike GetTempFileName, this path is not created, so any file found there came from
            // the server.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

            Assert.Equal("hellobingo", Ask(Request("NotHeld", "1.0", "CheckOut", "client data", file)));

            Assert.False(File.Exists(file));
            Assert.False(featureMap.ContainsKey("NotHeld"));
        }

        [Fact]
        public void CheckInRemovesFeatureAtZero()
        {
            featureMap["Solver"] = 2;

            // Each check in lowers the count by one: 2 becomes 1.
            Assert.Equal("hellobingo", Ask(Request("Solver", "1.0", "CheckIn", "", "")));
            Assert.Equal(1, featureMap["Solver"]);
            Ask(Request("Solver", "1.0", "CheckIn", "", ""));
            // When the count reaches zero, the entry is removed, not kept at 0.
            Assert.False(featureMap.ContainsKey("Solver"));
        }

        [Fact]
        public void WrongSizeRequestIsRefusedAndServingGoesOn()
        {
            // A 10-byte request is refused with a different reply, and the next test shows the
            // server still answers afterwards.
            Assert.Equal("hellohuh?", Ask(new byte[10]));
            Assert.Equal("hellobingo", Ask(Request("Solver", "1.0", "CheckIn", "", "")));
        }
    }

    public class PipeDataWrapTests
    {
        [Fact]
        public void FromBytesParsesTheFiveFields()
        {
            // Uses the same layout the pipe tests send, so both parse paths share one format.
            PipeDataWrap data = PipeDataWrap.FromBytes(PipeServerTests.Request("Feature", "3.0", "CheckIn", "input", "out.lic"));

            Assert.Equal(new[] { "Feature", "3.0", "CheckIn", "input", "out.lic" },
                new[] { data.featureName, data.version, data.action, data.input, data.outputFile });
        }

        [Fact]
        public void FromBytesRefusesAnotherSize()
        {
            // One byte more than the fixed size is enough for the request to be refused.
            Assert.Throws<ArgumentException>(() => PipeDataWrap.FromBytes(new byte[PipeDataWrap.PipeDataSize + 1]));
        }
    }
}
