// Stand-in for the TCP server that SocketClient (004_AlnolixSockets) talks to: a small server on 127.0.0.1 that
// speaks SocketClient's packets (a 2-byte little-endian length, then the payload). It echoes each packet back,
// keeps what it received, and lets its caller send raw bytes (to split or join packets) and drop its clients.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SocketServer
{
    public class LoopbackServer : IDisposable
    {
        private readonly TcpListener listener;
        private readonly List<Socket> clients = new List<Socket>();

        /// <summary>
        /// Every whole packet received from any client, in order of arrival.
        /// </summary>
        public readonly BlockingCollection<byte[]> Received = new BlockingCollection<byte[]>();

        /// <summary>
        /// When set, each received packet is sent back to its client.
        /// </summary>
        public bool Echo = true;

        /// <summary>
        /// Listens on 127.0.0.1 and the given port; 0 lets the system pick a free one (read it from Port).
        /// </summary>
        public LoopbackServer(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            var acceptThread = new Thread(AcceptLoop);
            acceptThread.IsBackground = true;
            acceptThread.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        public int ClientCount
        {
            get { lock (clients) return clients.Count; }
        }

        public static byte[] Frame(byte[] payload)
        {
            var bytes = new byte[payload.Length + 2];
            bytes[0] = (byte)(payload.Length & 0xff);
            bytes[1] = (byte)(payload.Length >> 8);
            Buffer.BlockCopy(payload, 0, bytes, 2, payload.Length);
            return bytes;
        }

        public bool WaitForClients(int count, int timeoutMs)
        {
            return SpinWait.SpinUntil(() => ClientCount >= count, timeoutMs);
        }

        public void SendPacket(byte[] payload)
        {
            SendRaw(Frame(payload));
        }

        /// <summary>
        /// Sends the bytes as they are to every client, e.g. half a packet, or two packets in one write.
        /// </summary>
        public void SendRaw(byte[] bytes)
        {
            foreach (var client in Clients())
                client.Send(bytes);
        }

        /// <summary>
        /// Closes every client's connection from the server's side.
        /// </summary>
        public void DropClients()
        {
            foreach (var client in Clients())
            {
                lock (clients) clients.Remove(client);
                try { client.Shutdown(SocketShutdown.Both); }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
                client.Close();
            }
        }

        public void Dispose()
        {
            listener.Stop();
            DropClients();
        }

        private Socket[] Clients()
        {
            lock (clients) return clients.ToArray();
        }

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    var client = listener.AcceptSocket();
                    lock (clients) clients.Add(client);
                    var readThread = new Thread(() => ReadLoop(client));
                    readThread.IsBackground = true;
                    readThread.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
            catch (InvalidOperationException) { }
        }

        private void ReadLoop(Socket client)
        {
            var header = new byte[2];
            try
            {
                while (ReadExactly(client, header))
                {
                    var packet = new byte[header[0] | header[1] << 8];
                    if (!ReadExactly(client, packet)) break;
                    Received.Add(packet);
                    if (Echo) client.Send(Frame(packet));
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
            lock (clients) clients.Remove(client);
            client.Close();
        }

        private static bool ReadExactly(Socket client, byte[] buffer)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int n = client.Receive(buffer, read, buffer.Length - read, SocketFlags.None);
                if (n == 0) return false;
                read += n;
            }
            return true;
        }
    }
}
