using DualSenseResource;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace DualSenseUDP.Tests
{
    /// <summary>
    /// The listener and watcher are static and start once a process, and kill ends them: these tests
    /// run in the order they are written, as the host app would call them.
    /// </summary>
    [TestCaseOrderer("DualSenseUDP.Tests.InOrderWritten", "DualSenseUDP.Tests")]
    [Collection("Stand")]
    public class DualSenseUdpTests : IDisposable
    {
        private const int Port = 47878;
        /// <summary>
        /// Static, so every test instance passes the same listener to EnableDualSense.
        /// </summary>
        private static readonly Listener first = new Listener();
        private readonly Stand stand = new Stand();

        public DualSenseUdpTests()
        {
            // xUnit builds a new instance for each test, so this runs before every test; the first
            // test checks that later calls change nothing.
            DualSenseUdp.EnableDualSense(Port, first);
        }

        public void Dispose()
        {
            stand.Dispose();
        }

        private static void Send(string json)
        {
            using (UdpClient client = new UdpClient())
            {
                byte[] datagram = Encoding.ASCII.GetBytes(json);
                client.Send(datagram, datagram.Length, "127.0.0.1", Port);
            }
        }

        private static string[] Arguments(string processName)
        {
            // cmdline holds NUL-separated arguments with a trailing NUL; Skip(1) drops the program
            // path. For example, "path\07878\0" yields {"7878", ""}, meaning the single argument
            // 7878.
            return File.ReadAllText("/proc/" + Process.GetProcessesByName(processName)[0].Id + "/cmdline").Split('\0').Skip(1).ToArray();
        }

        private void Cyberpunk()
        {
            string game = Path.Combine(stand.Root, "Cyberpunk 2077");
            stand.LocalConfig("[{\"GameId\":1,\"GamePath\":\"" + game + "\"}]");
            Stand.Sleep(game + "/bin/x64/plugins/cyber_engine_tweaks/mods/DualSense Support/config/CyberpunkUDP.exe");
        }

        [Fact]
        public void PacketsOnThePortReachTheFirstListener()
        {
            Listener other = new Listener();
            DualSenseUdp.EnableDualSense(Port + 1, other);
            // Json.NET boxes JSON integers as Int64, so the expected parameters below are 0L, 2L
            // and so on.
            Send("{\"instructions\":[{\"type\":1,\"parameters\":[0,2,12,1,2]},{\"type\":2,\"parameters\":[0,\"x\",true]}]}");

            Packet packet = first.Next(5000);
            Assert.Equal(new[] { 1, 2 }, packet.instructions.Select(instruction => instruction.type));
            Assert.Equal(new object[] { 0L, 2L, 12L, 1L, 2L }, packet.instructions[0].parameters);
            Assert.Equal(new object[] { 0L, "x", true }, packet.instructions[1].parameters);
            // The listener given to the second EnableDualSense call must get nothing within 500
            // ms.
            Assert.Null(other.Next(500));
        }

        [Fact]
        public void SetListennerSendsTheNextPacketsToTheNewListener()
        {
            Listener second = new Listener();
            DualSenseUdp.setListenner(second);
            Send("{\"instructions\":[{\"type\":3,\"parameters\":[]}]}");

            Assert.Equal(3, second.Next(5000).instructions[0].type);
            Assert.Null(first.Next(500));
            // Restores first for the tests that follow.
            DualSenseUdp.setListenner(first);
        }

        [Fact]
        public void CompanionStartsWith7878RestartsAndDiesWithTheGame()
        {
            Cyberpunk();
            Process game = stand.Game("Cyberpunk2077");
            Assert.True(Stand.Until(GameUtils.IsCyberpunkModRunning));
            Assert.Equal(new[] { "7878", "" }, Arguments("CyberpunkUDP"));

            Process companion = Process.GetProcessesByName("CyberpunkUDP")[0];
            companion.Kill();
            // After its companion is killed, the watcher is expected to start a new one, which
            // shows up as a different process id within Until's 10 seconds.
            Assert.True(Stand.Until(() => Process.GetProcessesByName("CyberpunkUDP").Any(process => process.Id != companion.Id)));

            game.Kill();
            Assert.True(Stand.Until(() => !GameUtils.IsCyberpunkModRunning()));
        }

        [Fact]
        public void TracksOneGameAtATime()
        {
            string rdr2 = Path.Combine(stand.Root, "Red Dead Redemption 2");
            stand.LocalConfig("[{\"GameId\":3,\"GamePath\":\"" + rdr2 + "\"}]");
            Stand.Sleep(rdr2 + "/DualSense/RDR2Udp.exe");
            Stand.Sleep(Stand.ModsFolder + "/forza_trigger/ForzaDualSense.exe");

            Process forza = stand.Game("ForzaHorizon5");
            Assert.True(Stand.Until(GameUtils.IsForzaModRunning));
            Process rdr2Game = stand.Game("RDR2");
            // Waits 2.5 s so the watcher has time to act; the RDR2 companion must still not start
            // while Forza is the tracked game.
            Thread.Sleep(2500);
            Assert.False(GameUtils.IsRDR2ModRunning());

            forza.Kill();
            // Only once Forza ends may the watcher switch to RDR2 and start its companion.
            Assert.True(Stand.Until(() => !GameUtils.IsForzaModRunning() && GameUtils.IsRDR2ModRunning()));
            rdr2Game.Kill();
            Assert.True(Stand.Until(() => !GameUtils.IsRDR2ModRunning()));
        }

        [Fact]
        public void KillEndsTheWatcherWithItsCompanionAndTheListenerAfterOneDatagram()
        {
            Cyberpunk();
            stand.Game("Cyberpunk2077");
            Assert.True(Stand.Until(GameUtils.IsCyberpunkModRunning));

            // Kill cannot be undone in this process, which is why this test runs last.
            DualSenseUdp.kill = true;
            Assert.True(Stand.Until(() => !GameUtils.IsCyberpunkModRunning()));
            Thread.Sleep(2500);
            Assert.False(GameUtils.IsCyberpunkModRunning());

            Assert.NotNull(DualSenseUdp.udpClient);
            // The listener is expected to see kill only after a datagram arrives, and then to drop
            // udpClient.
            Send("{\"instructions\":[]}");
            Assert.True(Stand.Until(() => DualSenseUdp.udpClient == null));
        }
    }

    public class Listener : DualSenseUdp.TriggerValueListener
    {
        private readonly BlockingCollection<Packet> packets = new BlockingCollection<Packet>();

        public void onTriggerValue(Packet packet)
        {
            packets.Add(packet);
        }

        public Packet Next(int milliseconds)
        {
            Packet packet;
            // On timeout TryTake returns false and leaves packet null, which the tests take as
            // nothing arrived.
            packets.TryTake(out packet, milliseconds);
            return packet;
        }
    }

    public class InOrderWritten : ITestCaseOrderer
    {
        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
        {
            // Method metadata tokens follow the order in which the methods are written in the
            // class.
            return testCases.OrderBy(testCase => ((IReflectionMethodInfo)testCase.TestMethod.Method).MethodInfo.MetadataToken);
        }
    }
}
