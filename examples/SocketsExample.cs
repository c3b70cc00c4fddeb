/*
 * Exercises SocketClient's packet framing and close reporting against a LoopbackServer created
 * with 0, whose port is then read from server.Port. It then does the same with
 * WebPlayerSocketClient, whose work is done by coroutines stepped by hand. The client callbacks
 * feed two BlockingCollections and an AutoResetEvent, so the main thread waits on them with
 * five-second time-outs through Text and Take instead of polling. The server side sends frames
 * joined together or split apart, so the client has to rebuild packets from the byte stream. Each
 * step relies on the connection that the previous step left open.
 */
using System;
using System.Collections.Concurrent;
using System.Text;
using System.Threading;
using Alnolix.Sockets;
using SocketServer;

namespace Examples
{
    /// <summary>
    /// A SocketClient against the loopback server stand-in: an echoed packet, two packets in one write, one packet
    /// in two writes, a close by the client and a drop by the server; then the coroutine client, stepped by hand.
    /// </summary>
    internal static class SocketsExample
    {
        public static void Run()
        {
            using (var server = new LoopbackServer(0))
            {
                // These hand results from the client's callbacks to this method, and every read of
                // them waits at most five seconds.
                var packets = new BlockingCollection<byte[]>();
                var closes = new BlockingCollection<SocketErrorTypes>();
                var connected = new AutoResetEvent(false);
                // The fourth callback, which takes a buffer, an offset and a count, is given an
                // empty body.
                var client = new SocketClient(() => connected.Set(), e => closes.Add(e), p => packets.Add(p), (b, o, n) => { });
                client.DebugLog = m => { };

                client.Connect("127.0.0.1", server.Port);
                // WaitOne returns false on a time-out, so this prints whether the connect callback
                // fired within five seconds.
                Console.WriteLine("connected to 127.0.0.1:" + server.Port + ": " + connected.WaitOne(5000));
                client.SendPacket(Encoding.UTF8.GetBytes("hello"));
                Console.WriteLine("echo: " + Text(packets));

                // Two frames go out in one buffer, so the client must cut them apart; the two Text
                // calls then take "one" and "two" in order.
                server.SendRaw(Join(LoopbackServer.Frame(Encoding.UTF8.GetBytes("one")), LoopbackServer.Frame(Encoding.UTF8.GetBytes("two"))));
                Console.WriteLine("joined: " + Text(packets) + ", " + Text(packets));

                var split = LoopbackServer.Frame(Encoding.UTF8.GetBytes("split packet"));
                // split[..5] is the first five bytes of the frame and split[5..] is the rest. The
                // sleep gives the first part time to be read on its own, so the client must hold a
                // partial frame until the rest arrives.
                server.SendRaw(split[..5]);
                Thread.Sleep(100);
                server.SendRaw(split[5..]);
                Console.WriteLine("split: " + Text(packets));

                // The payload is framed here with LoopbackServer.Frame before SendRawBytes, and
                // what comes back is the payload "raw".
                client.SendRawBytes(LoopbackServer.Frame(Encoding.UTF8.GetBytes("raw")));
                Console.WriteLine("raw bytes echoed: " + Text(packets));

                client.CloseSocket(SocketErrorTypes.Success);
                Console.WriteLine("client closed: " + Take(closes));

                // Waits up to five seconds for the server to see the close, so its client count
                // refers only to the new client below.
                SpinWait.SpinUntil(() => server.ClientCount == 0, 5000);
                client = new SocketClient(() => connected.Set(), e => closes.Add(e), p => packets.Add(p), (b, o, n) => { });
                client.DebugLog = m => { };
                client.Connect("127.0.0.1", server.Port);
                connected.WaitOne(5000);
                // The drop waits until the server has registered the client, so it is not issued
                // before the connection is accepted.
                server.WaitForClients(1, 5000);
                server.DropClients();
                Console.WriteLine("server dropped: " + Take(closes));

                var web = new WebPlayerSocketClient(() => connected.Set(), e => closes.Add(e), p => packets.Add(p), (b, o, n) => { });
                web.DebugLog = m => { };
                web.Connect("127.0.0.1", server.Port);
                // This client's connection is driven by its Connecting coroutine, stepped here
                // until Step returns false.
                var connecting = new Coroutine(web.Connecting(0));
                while (connecting.Step()) { }
                connected.WaitOne(5000);
                web.SendPacket(Encoding.UTF8.GetBytes("from coroutines"));
                // Received bytes are parsed by stepping ParseDataProcess. The loop steps it once
                // per round of about 1 ms, for up to 5000 rounds, and stops as soon as a packet is
                // taken.
                var parse = new Coroutine(web.ParseDataProcess());
                byte[] packet = null;
                for (int frame = 0; frame < 5000 && !packets.TryTake(out packet); frame++)
                {
                    parse.Step();
                    Thread.Sleep(1);
                }
                Console.WriteLine("coroutine client echo: " + (packet == null ? "(none)" : Encoding.UTF8.GetString(packet)));
                web.CloseSocket(SocketErrorTypes.Success);
                // The parse coroutine is stepped until it ends before the close type is read.
                while (parse.Step()) { }
                Console.WriteLine("coroutine client closed: " + Take(closes));
            }
        }

        /// <summary>
        /// Waits up to five seconds for a packet and decodes it as UTF-8, giving "(none)" on a
        /// time-out.
        /// </summary>
        private static string Text(BlockingCollection<byte[]> packets)
        {
            byte[] packet;
            return packets.TryTake(out packet, 5000) ? Encoding.UTF8.GetString(packet) : "(none)";
        }

        /// <summary>
        /// Waits up to five seconds for a close type, giving "(none)" on a time-out.
        /// </summary>
        private static string Take(BlockingCollection<SocketErrorTypes> closes)
        {
            SocketErrorTypes type;
            return closes.TryTake(out type, 5000) ? type.ToString() : "(none)";
        }

        /// <summary>
        /// Returns a new array holding a's bytes followed by b's.
        /// </summary>
        private static byte[] Join(byte[] a, byte[] b)
        {
            var bytes = new byte[a.Length + b.Length];
            a.CopyTo(bytes, 0);
            b.CopyTo(bytes, a.Length);
            return bytes;
        }
    }
}
