/*
 * Exercises SocketClient and WebPlayerSocketClient against a LoopbackServer on the loopback
 * address. The callbacks handed to each client feed this class's fields: the connect event, queues
 * of received packets and close reasons, and the debug log. The tests wait on those fields with
 * one shared timeout. SocketClient works on its own. The WebPlayer client's connect and parse
 * coroutines are driven by the test, through Coroutine.Run or by stepping them one at a time.
 * xUnit builds a new instance for each test, so these fields start empty in every test.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Alnolix.Sockets;
using Examples;
using SocketServer;
using Xunit;

namespace Tests.Sockets
{
    public class SocketClientTests
    {
        /// <summary>
        /// Milliseconds allowed for every wait here, including the deadline in StepUntil.
        /// </summary>
        private const int Timeout = 10000;

        /// <summary>
        /// Set by the client's connect callback; tests where the connect is refused check that it
        /// stays unset.
        /// </summary>
        private readonly ManualResetEventSlim connected = new ManualResetEventSlim();
        /// <summary>
        /// Each whole packet from the receive callback, in arrival order, so tests can take them
        /// one by one and compare.
        /// </summary>
        private readonly BlockingCollection<byte[]> packets = new BlockingCollection<byte[]>();
        /// <summary>
        /// The reason for each close; several tests also check that no second close follows.
        /// </summary>
        private readonly BlockingCollection<SocketErrorTypes> closes = new BlockingCollection<SocketErrorTypes>();
        /// <summary>
        /// Debug lines from the client; tests count lines containing "TryConnect" to count connect
        /// attempts.
        /// </summary>
        private readonly ConcurrentQueue<string> log = new ConcurrentQueue<string>();

        /// <summary>
        /// Routes the client's debug output into log. The generic return keeps the derived type, so
        /// WebPlayerSocketClient's own methods stay callable.
        /// </summary>
        private T Attach<T>(T client) where T : SocketClient
        {
            client.DebugLog = log.Enqueue;
            return client;
        }

        /// <summary>
        /// Waits on both sides, the client's connect callback and the server's accepted client.
        /// This way anything the server sends afterwards reaches a connected client. The fourth
        /// callback is ignored. A header length of 0 gives the unprefixed mode seen in the NoPrefix
        /// tests.
        /// </summary>
        private SocketClient Connect(LoopbackServer server, byte packetHeaderLength = 2)
        {
            var client = Attach(new SocketClient(connected.Set, closes.Add, packets.Add, (bytes, offset, count) => { }, packetHeaderLength));
            client.Connect("127.0.0.1", server.Port);
            Assert.True(connected.Wait(Timeout));
            Assert.True(server.WaitForClients(1, Timeout));
            return client;
        }

        /// <summary>
        /// Fails the test if no packet arrives within Timeout.
        /// </summary>
        private byte[] NextPacket()
        {
            Assert.True(packets.TryTake(out var packet, Timeout));
            return packet;
        }

        private SocketErrorTypes NextClose()
        {
            Assert.True(closes.TryTake(out var type, Timeout));
            return type;
        }

        /// <summary>
        /// Values run from seed upward and wrap past 255 through the byte cast. For example,
        /// Bytes(5, 0) is 0..4, and Bytes(700, 3) repeats its values every 256 bytes.
        /// </summary>
        private static byte[] Bytes(int count, int seed)
        {
            return Enumerable.Range(seed, count).Select(i => (byte)i).ToArray();
        }

        /// <summary>
        /// The listener is stopped before returning, so nothing listens on the port and a connect
        /// to it is expected to be refused.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Steps the coroutine with a 1 ms pause until the condition holds or the deadline passes.
        /// The last check is returned, so a condition met on the final step still passes.
        /// </summary>
        private static bool StepUntil(Coroutine coroutine, Func<bool> done)
        {
            var deadline = DateTime.Now.AddMilliseconds(Timeout);
            while (!done() && DateTime.Now < deadline)
            {
                coroutine.Step();
                Thread.Sleep(1);
            }
            return done();
        }

        [Fact]
        public void SendPacket_ComesBackWholeThroughOnReceivePacket()
        {
            using (var server = new LoopbackServer(0))
            {
                var client = Connect(server);
                // longer than 255 for both length bytes, and than one 512-byte read
                var payload = Bytes(700, 3);
                client.SendPacket(payload);

                // The server gets the bare payload, and the client then gets the same payload back
                // as a packet.
                Assert.True(server.Received.TryTake(out var received, Timeout));
                Assert.Equal(payload, received);
                Assert.Equal(payload, NextPacket());
                client.CloseSocket(SocketErrorTypes.Success);
            }
        }

        [Fact]
        public void ReceivedBytes_AreCutIntoWholePacketsWhenJoinedOrSplit()
        {
            using (var server = new LoopbackServer(0))
            {
                var client = Connect(server);
                var first = LoopbackServer.Frame(Bytes(5, 0));
                var split = LoopbackServer.Frame(Bytes(300, 7));

                // The first frame plus only one byte of the second frame's header, then 100 bytes,
                // then the rest. The pauses keep these three sends from arriving as one read.
                server.SendRaw(first.Concat(split.Take(1)).ToArray());
                Thread.Sleep(50);
                server.SendRaw(split.Skip(1).Take(100).ToArray());
                Thread.Sleep(50);
                server.SendRaw(split.Skip(101).ToArray());

                Assert.Equal(Bytes(5, 0), NextPacket());
                Assert.Equal(Bytes(300, 7), NextPacket());
                // Nothing is left over once both packets are cut out.
                Assert.False(packets.TryTake(out _, 100));
                client.CloseSocket(SocketErrorTypes.Success);
            }
        }

        [Fact]
        public void NoPrefix_ReceivedBytesComeAsOnePacketAndTheClientStillCloses()
        {
            using (var server = new LoopbackServer(0))
            {
                // With header length 0, whatever one read returns is delivered as the packet.
                var client = Connect(server, 0);
                server.SendRaw(Bytes(5, 9));
                Assert.Equal(Bytes(5, 9), NextPacket());
                Assert.False(packets.TryTake(out _, 100));

                client.CloseSocket(SocketErrorTypes.CustomDestroy);
                Assert.Equal(SocketErrorTypes.CustomDestroy, NextClose());
            }
        }

        [Fact]
        public void ALongFastStream_IsReceivedWhole()
        {
            using (var server = new LoopbackServer(0))
            {
                var client = Connect(server);
                // 4 MB that the server writes at once, so reads keep completing at once
                var payload = Bytes(60000, 1);
                // 70 frames of 60000 bytes each, sent in a single write; they must come out in
                // order and intact.
                server.SendRaw(Enumerable.Repeat(LoopbackServer.Frame(payload), 70).SelectMany(b => b).ToArray());
                for (int i = 0; i < 70; i++) Assert.Equal(payload, NextPacket());
                client.CloseSocket(SocketErrorTypes.Success);
            }
        }

        [Fact]
        public void SendRawBytes_GoesOutWithoutAPrefix()
        {
            using (var server = new LoopbackServer(0))
            {
                var client = Connect(server);
                // Sent as given. The server reads the first two bytes {3, 0} as a prefix for 3
                // bytes, so only {10, 20, 30} counts as the packet.
                client.SendRawBytes(new byte[] { 3, 0, 10, 20, 30 });
                Assert.True(server.Received.TryTake(out var received, Timeout));
                Assert.Equal(new byte[] { 10, 20, 30 }, received);
                client.CloseSocket(SocketErrorTypes.Success);
            }
        }

        /// <summary>
        /// A close by the client is reported as Success, and a drop by the server as
        /// LostConnection.
        /// </summary>
        [Theory]
        [InlineData(false, SocketErrorTypes.Success)]
        [InlineData(true, SocketErrorTypes.LostConnection)]
        public void OnDisconnect_TellsAClientCloseFromAServerDrop(bool serverDrops, SocketErrorTypes reason)
        {
            using (var server = new LoopbackServer(0))
            {
                var client = Connect(server);
                if (serverDrops) server.DropClients();
                else client.CloseSocket(SocketErrorTypes.Success);

                Assert.Equal(reason, NextClose());
                Assert.False(client.Connected);
                // Exactly one close is reported.
                Assert.False(closes.TryTake(out _, 200));
            }
        }

        [Fact]
        public void CloseSocket_WhileTheServerDropIsHandled_Returns()
        {
            using (var server = new LoopbackServer(0))
            {
                var client = Connect(server);
                var lost = new ManualResetEventSlim();
                // Holds the client's loss handling for 300 ms after it logs "Lost Connection", so
                // that CloseSocket below runs while that handling is still in progress.
                client.DebugLog = line => { if (line.Contains("Lost Connection")) { lost.Set(); Thread.Sleep(300); } };
                server.DropClients();
                Assert.True(lost.Wait(Timeout));

                // Run on a task and waited with a timeout, so a CloseSocket that hangs fails the
                // test instead of blocking it.
                Assert.True(Task.Run(() => client.CloseSocket(SocketErrorTypes.Success)).Wait(Timeout));
                NextClose();
            }
        }

        [Fact]
        public void CloseSocket_WhileAConnectIsPending_StaysClosed()
        {
            // The server's queue is full, so the client's connect waits.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            // A backlog of 0 lets the one queued socket below fill the queue.
            listener.Start(0);
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            using (var queued = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                queued.Connect(IPAddress.Loopback, port);
                var client = Attach(new SocketClient(connected.Set, closes.Add, packets.Add, (bytes, offset, count) => { }));
                // Zero interval, so any retry would come at once and show up in the count below.
                client.ConnectInterval = 0;
                client.Connect("127.0.0.1", port);
                // Waits until the first attempt has started, so that the close lands while the
                // connect is pending.
                Assert.True(SpinWait.SpinUntil(() => log.Any(line => line.Contains("TryConnect")), Timeout));
                Thread.Sleep(100);

                client.CloseSocket(SocketErrorTypes.Success);
                Assert.Equal(SocketErrorTypes.Success, NextClose());
                Thread.Sleep(300);
                // After the close, no further connect attempt was made.
                Assert.Equal(1, log.Count(line => line.Contains("TryConnect")));
            }
            // Stopped only after the queued socket has been disposed.
            listener.Stop();
        }

        [Fact]
        public void RefusedConnect_IsRetriedUpToTheLimit()
        {
            var client = Attach(new SocketClient(connected.Set, closes.Add, packets.Add, (bytes, offset, count) => { }));
            // With no listener on the port each connect is refused; three attempts are made, then
            // one LostConnection close.
            client.RetryConnectLimit = 3;
            client.ConnectInterval = 0;
            client.Connect("127.0.0.1", FreePort());

            Assert.Equal(SocketErrorTypes.LostConnection, NextClose());
            Assert.False(connected.IsSet);
            Assert.Equal(3, log.Count(line => line.Contains("TryConnect")));
        }

        [Fact]
        public void WebPlayerClient_RunsOnSteppedCoroutines()
        {
            using (var server = new LoopbackServer(0))
            {
                var client = Attach(new WebPlayerSocketClient(connected.Set, closes.Add, packets.Add, (bytes, offset, count) => { }));
                client.Connect("127.0.0.1", server.Port);
                // Runs the connect coroutine through Coroutine.Run.
                Coroutine.Run(client.Connecting(0));
                Assert.True(connected.Wait(Timeout));
                Assert.True(server.WaitForClients(1, Timeout));

                // Parsing only advances when the test steps this coroutine; both frames are sent
                // in one write.
                var parse = new Coroutine(client.ParseDataProcess());
                server.SendRaw(LoopbackServer.Frame(Bytes(3, 1)).Concat(LoopbackServer.Frame(Bytes(4, 2))).ToArray());
                Assert.True(StepUntil(parse, () => packets.Count == 2));
                Assert.Equal(Bytes(3, 1), NextPacket());
                Assert.Equal(Bytes(4, 2), NextPacket());

                client.CloseSocket(SocketErrorTypes.Success);
                Assert.True(StepUntil(parse, () => closes.Count == 1));
                Assert.Equal(SocketErrorTypes.Success, NextClose());
                // After the close has been reported, one more step reports that the coroutine has
                // finished.
                Assert.False(parse.Step());
            }
        }

        [Fact]
        public void WebPlayerClient_NoPrefix_ReceivedBytesComeAsOnePacket()
        {
            using (var server = new LoopbackServer(0))
            {
                var client = Attach(new WebPlayerSocketClient(connected.Set, closes.Add, packets.Add, (bytes, offset, count) => { }, 0));
                client.Connect("127.0.0.1", server.Port);
                Coroutine.Run(client.Connecting(0));
                Assert.True(connected.Wait(Timeout));
                Assert.True(server.WaitForClients(1, Timeout));

                var parse = new Coroutine(client.ParseDataProcess());
                server.SendRaw(Bytes(5, 9));
                Assert.True(StepUntil(parse, () => packets.Count > 0));
                Assert.Equal(Bytes(5, 9), NextPacket());

                client.CloseSocket(SocketErrorTypes.CustomDestroy);
                Assert.True(StepUntil(parse, () => closes.Count == 1));
                Assert.Equal(SocketErrorTypes.CustomDestroy, NextClose());
                // Closing delivered no stray packet.
                Assert.Empty(packets);
            }
        }

        [Fact]
        public void WebPlayerClient_RefusedConnectClosesWithoutRetry()
        {
            var client = Attach(new WebPlayerSocketClient(connected.Set, closes.Add, packets.Add, (bytes, offset, count) => { }));
            client.Connect("127.0.0.1", FreePort());
            Coroutine.Run(client.Connecting(0));
            // The refusal is reported through the parse coroutine, so it is stepped until the
            // close appears.
            Assert.True(StepUntil(new Coroutine(client.ParseDataProcess()), () => closes.Count == 1));

            Assert.Equal(SocketErrorTypes.LostConnection, NextClose());
            Assert.False(connected.IsSet);
            // Unlike SocketClient with a retry limit, a single attempt is made.
            Assert.Equal(1, log.Count(line => line.Contains("TryConnect")));
        }

        /// <summary>
        /// The clients are created in Drop, so they are unreachable here. The test passes if
        /// collecting them and running their finalizers does not fail the run.
        /// </summary>
        [Fact]
        public void NeverConnectedClients_AreCollectedWithTheProcessStillRunning()
        {
            Drop();
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Without inlining, no reference to the clients stays in this test's frame when GC.Collect
        /// runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Drop()
        {
            Attach(new SocketClient(connected.Set, closes.Add, packets.Add, (bytes, offset, count) => { }));
            Attach(new WebPlayerSocketClient(connected.Set, closes.Add, packets.Add, (bytes, offset, count) => { }));
        }
    }
}
