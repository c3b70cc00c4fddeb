/*
 * Runs an IPv4 TCP client that connects with timed retries, buffers received bytes in one shared
 * stream and cuts that stream into packets behind a little-endian length header. In SocketClient,
 * Connect resets the buffer and starts a connect thread and a parse thread. A successful connect
 * starts a receive loop that appends to the buffer, while the parse thread polls the buffer and
 * raises the packet callback. CloseSocket sets a flag that ends the parse thread, which then
 * starts a thread that raises the disconnect callback once the other threads stop.
 * WebPlayerSocketClient keeps the framing but exposes its loops as enumerators that a host steps.
 */
#define DEBUG
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Diagnostics;

namespace Alnolix.Sockets
{
    public class SocketClient
    {
        /// <summary>
        /// When set, this receives every debug message, and the console and debug outputs are
        /// skipped.
        /// </summary>
        public ClientEvent<string> DebugLog;
	
        protected void ConsoleDebug(string message)
        {
	        if (DebugLog != null) DebugLog("[SocketClient]: " + message);
	        else
	        {
		        Console.WriteLine("[SocketClient]: " + message);
		        #pragma warning disable
		        // Debug.WriteLine is compiled only when DEBUG is defined, which the #define at the
		        // top of this file ensures.
		        Debug.WriteLine("[SocketClient]: " + message);
		        #pragma warning restore
	        }
        }

        //パケットバッファ
        protected const int MaxBufferSize = 512;
        //ソケット
        protected Socket socket;
        protected BinaryWriter sendWriter;
        /// <summary>
        /// Holds received bytes that are not yet parsed into packets. ReceiveHandler appends at its
        /// end and ParseData consumes from its start, each under a lock on this stream. Connect
        /// replaces it on every call.
        /// </summary>
        protected MemoryStream recieveStream;
        protected BinaryReader recieveReader;
        protected BinaryWriter recieveWriter;
        /// <summary>
        /// Scratch array for the bytes moved out of recieveStream while the stream is compacted or
        /// a packet is read.
        /// </summary>
        protected byte[] recieveData;

        //IPV4 
        protected string ip = "127.0.0.1";
        protected int port = 3000;
        
        /// <summary>
        /// Size of the length prefix on received data; zero switches parsing to pass every buffered
        /// chunk through unframed.
        /// </summary>
        protected byte packetHeaderLength = 2;
        private Thread connectTHread;
        
        private Thread parseTHread;
        private Thread disconnectTHread;
        /// <summary>
        /// Serializes connect, connect completion and close; CloseSocket takes it before the stream
        /// lock.
        /// </summary>
        private object connectAsyncLock = new object();

        private DateTime startConnectTime;
        /// <summary>
        /// The first attempt counts: with 3, a client tries at most three times before it closes
        /// with LostConnection.
        /// </summary>
        public byte RetryConnectLimit = 3;
        /// <summary>
        /// Seconds to wait between a failed attempt and the next one.
        /// </summary>
        public int ConnectInterval = 7;

        protected int connectAttempt = 0;

        /// <summary>
        /// Zero means the next buffered bytes are a length header; any other value is the body
        /// length still awaited.
        /// </summary>
        protected ushort nextPacketLength = 0;

        /// <summary>
        /// Set by CloseSocket and read by the parse loop, which raises the disconnect callback and
        /// clears it; the connect loop also stops when it sees it.
        /// </summary>
        protected bool wasDisconnect = false;

        /// <summary>
        /// Reason passed to the disconnect callback; the base class reads it only at dispatch time,
        /// so the last CloseSocket before then wins.
        /// </summary>
        protected SocketErrorTypes closeErrorType = SocketErrorTypes.Unknown;

        /// <summary>
        /// All four callbacks are required. They are added through the virtual event accessors, so
        /// a subclass's overrides already apply here.
        /// </summary>
        public SocketClient(ClientEvent onConnect, ClientEvent<SocketErrorTypes> onDisconnect, ClientEvent<byte[]> onReceivePacket, ReceiveBytesEvent onReceiveBytes, byte packetHeaderLength = 2)
        {
            if (onConnect == null) throw new Exception("Connect callback function should not be null!");
            if (onDisconnect == null) throw new Exception("Disconnect callback function should not be null!");
            if (onReceivePacket == null) throw new Exception("ReceivePacket callback function should not be null!");
            if (onReceiveBytes == null) throw new Exception("ReceiveBytes callback function should not be null!");
            OnConnect += onConnect;
            OnDisconnect += onDisconnect;
            OnReceivePacket += onReceivePacket;
            OnReceiveBytes += onReceiveBytes;
            this.packetHeaderLength = packetHeaderLength;
        }

        /// <summary>
        /// The finalizer closes the socket. A client that never called Connect has no recieveStream
        /// to lock and nothing to close.
        /// </summary>
        ~SocketClient()
        {
            if (recieveStream != null) CloseSocket(SocketErrorTypes.Destroy);
        }

        protected event ClientEvent onConnect;
        public virtual event ClientEvent OnConnect
        {
            // The first handler is added without a lock, as there is no delegate yet to lock on;
            // later adds lock on the current delegate.
            add
            {
                if(onConnect != null)
                {
                    lock(onConnect)
                    onConnect += value;
                }
                else onConnect += value;
            }
            remove
            {
                lock(onConnect)
                {
                    // Removal is refused while only one handler is left, so the event never
                    // becomes empty after construction and DispatchOnConnect can invoke it without
                    // a null check.
                    if (onConnect.GetInvocationList().Length < 2) throw new Exception("Connect callback function should not be null!");
                    onConnect -= value;
                }
            }
        }

        protected event ClientEvent<SocketErrorTypes> onDisconnect;
        public virtual event ClientEvent<SocketErrorTypes> OnDisconnect
        {
            add 
            {
                if (onDisconnect != null)
                {
                    lock(onDisconnect)
                        onDisconnect += value;
                }
                else onDisconnect += value;
            }
            remove
            {
                lock (onDisconnect)
                {
                    // Same rule here: the last disconnect handler cannot be removed, which lets
                    // DispatchOnDisconnect call it directly.
                    if(onDisconnect.GetInvocationList().Length < 2) throw new Exception("Disconnect callback function should not be null!");
                    onDisconnect -= value;
                }
            }
        }

        protected event ClientEvent<byte[]> onReceivePacket;
        public virtual event ClientEvent<byte[]> OnReceivePacket
        {
            add 
            {                
                if (onReceivePacket != null)
                {
                    lock (onReceivePacket)
                        onReceivePacket += value;
                }
                else onReceivePacket += value;
            }
            remove
            {
                lock (onReceivePacket)
                {
                    // The last packet handler cannot be removed either, since
                    // DispatchOnReceivePacket invokes the event directly.
                    if (onReceivePacket.GetInvocationList().Length < 2) throw new Exception("ReceivePacket callback function should not be null!");
                    onReceivePacket -= value;
                }
            }
        }

        protected event ReceiveBytesEvent onReceiveBytes;
        public virtual event ReceiveBytesEvent OnReceiveBytes
        {
            add 
            { 
                if(onReceiveBytes != null)
                {
                    lock(onReceiveBytes)
                        onReceiveBytes += value;
                }
                else onReceiveBytes += value;
            }
            remove 
            {
                lock (onReceiveBytes)
                {
                    // The last raw-bytes handler stays for the same reason: ReceiveHandler calls
                    // onReceiveBytes without a null check.
                    if (onReceiveBytes.GetInvocationList().Length < 2) throw new Exception("ReceiveBytes callback function should not be null!");
                    onReceiveBytes -= value;
                }
            }
        }

        public string IP { get { return ip; } }
        public int Port { get { return port; } }

        /// <summary>
        /// False before the first connect and after CloseSocket, which sets socket to null.
        /// </summary>
        public bool Connected
        {
            get{ return socket != null && socket.Connected; }
        }

        /// <summary>
        /// Starts a fresh connection. It resets the buffer and header state, closes any current
        /// socket, then starts a connect thread with no delay and a parse thread that runs until
        /// the next close.
        /// </summary>
        public virtual void Connect(string ip, int port)
        {            
            lock(connectAsyncLock)
            {
                // A second Connect is rejected while the previous one is still connecting or its
                // parse thread is running. From the disconnect thread itself it is allowed, so a
                // handler can reconnect inside onDisconnect.
                if (connectTHread != null && connectTHread.IsAlive) throw new Exception("The connection process is already running!");
                if (parseTHread != null && parseTHread.IsAlive) throw new Exception("Socket is already connected!");
                if (disconnectTHread != null && disconnectTHread.IsAlive && Thread.CurrentThread != disconnectTHread) throw new Exception("Socket is already connected!");
                
                this.ip = ip;
                this.port = port;                

                connectAttempt = 0;
                // The buffer is replaced before CloseSocket runs, so that call locks the new
                // stream, and data left from an earlier connection is dropped.
                recieveData = new byte[0];
                recieveStream = new MemoryStream();
                recieveReader = new BinaryReader(recieveStream);
                recieveWriter = new BinaryWriter(recieveStream);

                // Closes the old socket and aborts any old connect thread. The flag this sets is
                // cleared below, before the new parse thread starts, so that thread does not
                // report this close.
                CloseSocket(SocketErrorTypes.Reconnect);
                
                try
                {
                    // On the first Connect no parse thread exists, so Join throws and the
                    // exception is swallowed. Otherwise the check above has already made sure the
                    // thread has ended.
                    parseTHread.Join();
                }
                catch { }

                wasDisconnect = false;
                ReuseSocket();

                connectTHread = new Thread(Connecting);
                connectTHread.IsBackground = true;
                // Set just before the thread starts, so Connecting measures its delay from here.
                startConnectTime = DateTime.Now;
                // A wait of 0 makes the first attempt immediate.
                connectTHread.Start(0);

                parseTHread = new Thread(ParseDataProcess);
                parseTHread.IsBackground = true;
                parseTHread.Start();
            }
        }

        /// <summary>
        /// Busy-waits until wait seconds have passed, then makes one attempt under
        /// connectAsyncLock. If CloseSocket sets wasDisconnect first, it gives up without trying.
        /// For ConnectInterval 7 it loops for about seven seconds, then increments connectAttempt
        /// and calls TryConnect on a new socket.
        /// </summary>
        private void Connecting(object wait)
        {
            // Subtracts the seconds already passed since the thread was scheduled; the start time
            // is then reset, so the remainder is counted from here.
            int delay = (int)wait - (DateTime.Now - startConnectTime).Seconds;
            startConnectTime = DateTime.Now;
            while (true)
            {
                var span = (DateTime.Now - startConnectTime);
                if (wasDisconnect) break;
                // Compares the Seconds component of the elapsed span, which is a whole number of
                // seconds.
                if (span.Seconds >= delay)
                {
                    lock (connectAsyncLock)
                    {
                        ++connectAttempt;
                        ReuseSocket();
                        TryConnect();
                    }
                    break;
                }
            }
        }

        //何回も接続しなおす場合、Closeしてからnewし直す必要がある。
        protected void ReuseSocket()
        {
            // Any failure of Close, including a null socket on first use, is ignored. A new IPv4
            // TCP socket always replaces the old one.
            try
            {
                socket.Close();
            }
            catch { }
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        }

        //CLIENT => SERVER
        //  1. 接続
        //CLIENT <= SERVER
        //  2. 接続の受理
        protected void TryConnect()
        {
            // IPAddress.Parse accepts only a numeric address, not a host name.
            IPEndPoint iPEndPoint = new IPEndPoint(IPAddress.Parse(ip), port);
            
            SocketAsyncEventArgs connectArgs = new SocketAsyncEventArgs();
            connectArgs.RemoteEndPoint = iPEndPoint;
            connectArgs.Completed += ConnectHandler;

            ConsoleDebug("SocketClient TryConnect: " + iPEndPoint.Address + ":" + iPEndPoint.Port);

            bool mightBePending = socket.ConnectAsync(connectArgs);
            // When ConnectAsync completes synchronously, Completed is not raised, so the handler
            // is called here.
            if (mightBePending == false) ConnectHandler(socket, connectArgs);
        }

        /// <summary>
        /// A failure schedules another Connecting thread after ConnectInterval, until
        /// connectAttempt reaches RetryConnectLimit. With the defaults, failed attempts 1 and 2 are
        /// retried and a third failure closes with LostConnection. On success, the receive loop
        /// starts before onConnect runs, so data arriving during the callback is already buffered.
        /// </summary>
        protected virtual void ConnectHandler(object s, SocketAsyncEventArgs e)
        {
            lock(connectAsyncLock)
            {
                ConsoleDebug("ConnectHandler: " + s + " / " + e.SocketError);
                // A connect on a socket the client has since closed is neither retried nor reported.
                if (s != socket) return;
            
                if (e.SocketError != SocketError.Success)
                {
                    if(connectAttempt < RetryConnectLimit)
                    {
                        connectTHread = new Thread(Connecting);
                        connectTHread.IsBackground = true;
                        startConnectTime = DateTime.Now;
                        connectTHread.Start(ConnectInterval);
                    }
                    else
                    {
                        CloseSocket(SocketErrorTypes.LostConnection);
                    }
                    
                    return;
                }
                
                StartReceive();
                DispatchOnConnect();
            }
        }        

        protected void DispatchOnConnect()
        {
            onConnect();
        }

        //SERVER <= CLIENT
        public void SendPacket(byte[] packet)
        {
            // Does nothing before a connect attempt or after a close.
            if (socket == null) return;

            // The prefix is always two bytes, whatever packetHeaderLength is set to.
            packet = AddPackageHeader(packet);

            SendBytes(packet);
        }

        //SERVER <= CLIENT
        public void SendRawBytes(byte[] data)
        {
            // Sent exactly as given, with no length prefix.
            if (socket == null) return;

            SendBytes(data);
        }

        protected void SendBytes(byte[] data)
        { 
            try
            {
                // A new args object is made for each call, as one still in use by a pending send
                // cannot be reused.
                SocketAsyncEventArgs sendArgs = new SocketAsyncEventArgs();
                sendArgs.RemoteEndPoint = socket.RemoteEndPoint;
                sendArgs.UserToken = null;
                sendArgs.SetBuffer(data, 0, data.Length);
                // No Completed handler is attached, so a send that finishes later reports nothing
                // here; an exception thrown while starting the send closes the client with
                // LostConnection.
                socket.SendAsync(sendArgs);
            }
            catch
            {
                CloseSocket(SocketErrorTypes.LostConnection);
            }
        }

        //SERVER => CLIENT
        //メッセージを受信する準備
        protected void StartReceive()
        {
            // Returns quietly if CloseSocket has already cleared the socket.
            if (socket == null)
            {
                return;
            }

            SocketAsyncEventArgs receiveArgs = new SocketAsyncEventArgs();
            receiveArgs.RemoteEndPoint = socket.RemoteEndPoint;
            // Each read takes at most MaxBufferSize bytes. This one args object and buffer carry
            // the whole receive loop, as ReceiveHandler passes it back to ReceiveAsync.
            receiveArgs.SetBuffer(new byte[MaxBufferSize], 0, MaxBufferSize);
            receiveArgs.Completed += ReceiveHandler;
            
            bool mightBePending = socket.ReceiveAsync(receiveArgs);
            // As with connect, a synchronous completion raises no Completed event, so the handler
            // is called here.
            if (mightBePending == false) ReceiveHandler(socket, receiveArgs);
        }

        //SERVER => CLIENT
        //メッセージを受信した
        protected virtual void ReceiveHandler(object s, SocketAsyncEventArgs e)
        {            
            // Appends each completed read to recieveStream under its lock, then posts the next
            // read with the same args. A zero-byte read, which on TCP means the peer closed, or
            // any socket error ends the loop and closes with LostConnection.
            lock (recieveStream)
            {                
                // A receive on a socket the client has already closed (or replaced) must not
                // overwrite the reason CloseSocket was given.
                if (s != socket) return;
                if (e.SocketError == SocketError.Success)
                {
                    if (socket.Connected && e.BytesTransferred > 0)
                    {
                        // Moves to the end first, since ParseData reads from position 0.
                        recieveStream.Position = recieveStream.Length;
                        recieveWriter.Write(e.Buffer, e.Offset, e.BytesTransferred);

                        // Trims capacity to the data length; after the write, Position equals
                        // Length.
                        if (recieveStream.Capacity > recieveStream.Position)
                            recieveStream.Capacity = (int)recieveStream.Position;

                        // Raw bytes go to onReceiveBytes at once, before ParseData splits them
                        // into packets.
                        onReceiveBytes(e.Buffer, e.Offset, e.BytesTransferred);
                        
                        bool mightBePending = socket.ReceiveAsync(e);
                        // A synchronous completion is handled on a pool thread, after this lock is
                        // released, so a long run of immediate reads does not deepen the stack.
                        if (mightBePending == false) ThreadPool.QueueUserWorkItem(state => ReceiveHandler(s, e));
                        return;
                    }
                    else
                    {
                        ConsoleDebug("Lost Connection !");
                    }
                }
                else
                {
                    ConsoleDebug("ERROR: ReceiveHandler ["+e.SocketError.ToString() +"]");
                }
            }
            // Closed after the stream lock is released, as CloseSocket takes connectAsyncLock first.
            CloseSocket(SocketErrorTypes.LostConnection);
        }

        /// <summary>
        /// Splits as many whole packets off the front of the buffer as it holds, in two phases
        /// driven by nextPacketLength: read a header, then wait for that many body bytes. Example:
        /// buffered 05 00 AA BB CC DD EE FF gives length 5. It dispatches AA through EE, keeps FF,
        /// and returns, as one byte is too short for a header.
        /// </summary>
        private void ParseData()
        {
            while (true)
            {
                if (packetHeaderLength > 0 && nextPacketLength == 0)
                {
                    lock (recieveStream)
                    {
                        if (recieveStream.Length >= packetHeaderLength)
                        {
                            recieveStream.Position = 0;
                            // BinaryReader reads little-endian, matching AddPackageHeader's
                            // low-byte-first prefix, so 2C 01 gives 300. A header of 0 leaves
                            // nextPacketLength at 0, so no empty packet is raised and the next two
                            // bytes are read as a header.
                            nextPacketLength = recieveReader.ReadUInt16();
                            // Moves the bytes after the header to the front of the stream, so the
                            // body starts at position 0.
                            recieveData = recieveReader.ReadBytes((int)recieveStream.Length - packetHeaderLength);
                            recieveStream.SetLength(0);
                            recieveStream.Write(recieveData, 0, recieveData.Length);
                            if (recieveStream.Capacity > recieveStream.Length)
                                recieveStream.Capacity = (int)recieveStream.Length;
                        }
                        else
                        {
                            break;
                        }
                    }
                }

                // With no header nothing frames the stream. The bytes received so far go out as one
                // packet, and ParseData returns until more bytes come.
                if (packetHeaderLength == 0)
                {
                    lock (recieveStream)
                    {
                        if (recieveStream.Length > 0) DispatchOnReceivePacket(recieveStream.ToArray());
                        recieveStream.SetLength(0);
                    }
                    break;
                }

                if (packetHeaderLength > 0 && nextPacketLength > 0)
                {
                    lock (recieveStream)
                    {
                        // The body is dispatched only once all of it has arrived. Otherwise
                        // ParseData returns and keeps the header's length for the next call.
                        if (recieveStream.Length >= nextPacketLength)
                        {
                            recieveStream.Position = 0;
                            recieveData = recieveReader.ReadBytes(nextPacketLength);
                            // The packet callback runs on the parse thread while the stream lock
                            // is held, so ReceiveHandler waits until it returns.
                            DispatchOnReceivePacket(recieveData);

                            if (recieveStream.Length > nextPacketLength)
                            {
                                // Bytes after this packet, the start of the next header, are kept
                                // at the front.
                                recieveData = recieveReader.ReadBytes((int)recieveStream.Length - nextPacketLength);                                
                                recieveStream.SetLength(0);
                                recieveStream.Write(recieveData, 0, recieveData.Length);
                                if (recieveStream.Capacity > recieveStream.Length)
                                    recieveStream.Capacity = (int)recieveStream.Length;
                            }
                            else
                            {
                                //blockとかの関係で遅延がおきてきた時残ってるbyte[]削除されない
                                recieveStream.SetLength(0);                                
                            }
                            // Back to the header phase; the loop goes on while whole packets
                            // remain.
                            nextPacketLength = 0;
                        }
                        else
                        {
                            break;
                        }
                    }
                }                
            }
        }

        protected void DispatchOnReceivePacket(byte[] packet)
        {
            onReceivePacket(packet);
        }

        //データサイズを先頭に付加して送信する場合。
        private void WritePacketLength(int length)
        {
            sendWriter.Write((ushort)((length & 0xff) << 8 | (length >> 8) & 0xff));
        }

        /// <summary>
        /// Body of the parse thread. It calls ParseData over and over without pausing until
        /// CloseSocket sets wasDisconnect. It then starts one disconnect thread, clears the flag
        /// and ends, which lets that thread go on.
        /// </summary>
        private void ParseDataProcess()
        {
            while (true)
            {
                //環境によって接続不可能エラーが発生し、パケットバッファが確保できないことがある。
                //サーバーが落ちているか正しいIPか?環境側にブロックされているかも?
                if(wasDisconnect)
                {
                    // A disconnect thread that is still running is not started a second time.
                    if(disconnectTHread == null || !disconnectTHread.IsAlive)
                    {
                        disconnectTHread = new Thread(DispatchDisconnectEvent);
                        disconnectTHread.IsBackground = true;
                        disconnectTHread.Start(closeErrorType);
                    }
                    wasDisconnect = false;
                    break;
                }
                if (recieveStream != null)
                {
                    ParseData();
                }
            }
        }

        /// <summary>
        /// Spins until the parse and connect threads have ended, so onDisconnect is raised only
        /// after both have stopped, and reads closeErrorType at that moment. It runs on its own
        /// thread, which is why Connect accepts being called from it.
        /// </summary>
        protected virtual void DispatchDisconnectEvent(object errorType)
        {
            while ((parseTHread != null && parseTHread.IsAlive) || (connectTHread != null && connectTHread.IsAlive)) { }//スレッドが終わるまで待機

            DispatchOnDisconnect(closeErrorType);
        }

        protected void DispatchOnDisconnect(SocketErrorTypes err)
        {
            onDisconnect(err);
        }

        //クライアント側から任意のタイミングでソケットを切断したい時に利用
        public virtual void CloseSocket(SocketErrorTypes errorType)
        {
            // Takes connectAsyncLock and then the stream lock, the same order Connect uses, and
            // needs Connect to have created recieveStream. It stops any pending connect thread,
            // records the reason, closes and clears the socket, and drops a half-read header. The
            // parse loop then notices wasDisconnect and reports the reason.
            lock (connectAsyncLock)
            {
                lock (recieveStream)
                {
                    ConsoleDebug("CloseSocket " + errorType);
               
                    try
                    {
                        // Exceptions from the abort, including when no connect thread exists, are
                        // swallowed; the Connecting loop also stops on its own once wasDisconnect
                        // is set.
                        connectTHread.Abort();                       
                    }
                    catch { }
                    connectTHread = null;
                    wasDisconnect = true;
                    closeErrorType = errorType;

                    if (socket != null)
                    {
                        try
                        {
                            socket.Close();
                        }
                        catch { }
                        socket = null;
                        // A leftover body length would make the next connection's first bytes be
                        // read as a body instead of a header.
                        nextPacketLength = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Prefixes a two-byte length, low byte first, the order ParseData reads back. For 300
        /// bytes (0x012C) the prefix is 2C 01. Only the low 16 bits of the length fit.
        /// </summary>
        internal static byte[] AddPackageHeader(byte[] package)
        {
            int length = package.Length;
            byte[] ret = new byte[package.Length + 2];
            ret[1] = (byte)(length >> 8);
            ret[0] = (byte)(length & 0xff);
            Buffer.BlockCopy(package, 0, ret, 2, package.Length);
            return ret;
        }

        public static ushort SwapUInt16(ushort v)
        {
            // Reverses the two bytes: 0x1234 becomes 0x3412.
            return (ushort)(((v & 0xff) << 8) | ((v >> 8) & 0xff));
        }

        public static short SwapInt16(short v)
        {
            return (short)(((v & 0xff) << 8) | ((v >> 8) & 0xff));
        }

        public static int SwapInt32(int v)
        {
            // Swaps the bytes of each half and exchanges the halves, so 0x11223344 becomes
            // 0x44332211. The 0xffff masks stop a negative short from sign-extending into the
            // upper half.
            return (((SwapInt16((short)v) & 0xffff) << 0x10) | (SwapInt16((short)(v >> 0x10)) & 0xffff));
        }

        public static uint SwapUInt32(uint v)
        {
            return (uint)(((SwapUInt16((ushort)v) & 0xffff) << 0x10) | (SwapUInt16((ushort)(v >> 0x10)) & 0xffff));
        }

        public static long SwapInt64(long v)
        {
            // Same scheme one size up: each 32-bit half is reversed and the halves are exchanged,
            // with masks to keep sign extension out of the upper bits.
            return (((SwapInt32((int)v) & (long)0xffffffff) << 0x20) | (SwapInt32((int)(v >> 0x20)) & (long)0xffffffff));
        }

        public static ulong SwapUInt64(ulong v)
        {
            // Unsigned form of SwapInt64: 0x0102030405060708 becomes 0x0807060504030201.
            return (((SwapUInt32((uint)v) & (ulong)0xffffffff) << 0x20) | (SwapUInt32((uint)(v >> 0x20)) & (ulong)0xffffffff));
        }
    }

    //WebPlayer用。WebPlayer上でのThreadを利用した通信はサンドボックスで実行できない為、
    //MonoBehaviorで通信用コルーチンを登録して通信を可能にしたもの
    public class WebPlayerSocketClient : SocketClient
    {
        /// <summary>
        /// Start time used by the coroutine form of Connecting, separate from the base class's
        /// private field.
        /// </summary>
        private DateTime startConnectTime;

        public WebPlayerSocketClient(ClientEvent onConnect, ClientEvent<SocketErrorTypes> onDisconnect, ClientEvent<byte[]> onReceivePacket, ReceiveBytesEvent onReceiveBytes, byte packetHeaderLength = 2) : base(onConnect, onDisconnect, onReceivePacket, onReceiveBytes, packetHeaderLength)
        {
        }

        //接続完了
        public override event ClientEvent OnConnect
        {
            // These overrides add and remove directly, without the base class's lock or its
            // last-handler rule.
            add { onConnect += value; }
            remove { onConnect -= value; }
        }

        //切断した
        public override event ClientEvent<SocketErrorTypes> OnDisconnect
        {
            add { onDisconnect += value; }
            remove { onDisconnect -= value; }
        }

        //パケットを受信した
        public override event ClientEvent<byte[]> OnReceivePacket
        {
            add { onReceivePacket += value; }
            remove { onReceivePacket -= value; }
        }

        //データを受信した
        public override event ReceiveBytesEvent OnReceiveBytes
        {
            add { onReceiveBytes += value; }
            remove { onReceiveBytes -= value; }
        }

        /// <summary>
        /// Resets state like the base Connect, but it starts no threads and takes no lock. The
        /// attempt starts only when the host steps Connecting, and packets are parsed only while
        /// the host steps ParseDataProcess.
        /// </summary>
        public override void Connect(string ip, int port)
        {
            this.ip = ip;
            this.port = port;

            connectAttempt = 0;
            recieveData = new byte[0];
            recieveStream = new MemoryStream();
            recieveReader = new BinaryReader(recieveStream);
            recieveWriter = new BinaryWriter(recieveStream);

            CloseSocket(SocketErrorTypes.Reconnect);

            // The flag set by the reconnect close above is cleared at once, so that close is not
            // reported.
            wasDisconnect = false;
            ReuseSocket();

            //EXE時は動的にスレッドを生成できるが、WebPlayerでは無理。
            //あらかじめ実行するコルーチン登録した上でフラグ管理しスレッドの動きを模す。
        }

        /// <summary>
        /// Coroutine form of the connect wait. Each step yields null until wait seconds have
        /// passed, then it makes one attempt and ends; if a close happens first, it ends without
        /// trying. RetryConnectLimit is not consulted, as ConnectHandler below closes on the first
        /// failure.
        /// </summary>
        public System.Collections.IEnumerator Connecting(int wait)
        {
            startConnectTime = DateTime.Now;
            // The start time was set on the line above, so delay equals wait.
            var delay = wait - (DateTime.Now - startConnectTime).Seconds;
            while (true)
            {
                var span = (DateTime.Now - startConnectTime);
                if (wasDisconnect) break;
                if (span.Seconds >= delay)
                {
                    ConsoleDebug("Connecting: " + span.Seconds + " / " + delay);
                    ++connectAttempt;
                    ReuseSocket();
                    TryConnect();
                    break;
                }
                else
                {
                    yield return null;
                }
            }
        }

        /// <summary>
        /// Any failure closes with LostConnection at once; success starts the receive loop and then
        /// calls onConnect. No lock is taken.
        /// </summary>
        protected override void ConnectHandler(object s, SocketAsyncEventArgs e)
        {
            ConsoleDebug("ConnectHandler: " + s + " / " + e.SocketError);

            if (e.SocketError != SocketError.Success)
            {                
                CloseSocket(SocketErrorTypes.LostConnection);
                return;
            }

            StartReceive();
            DispatchOnConnect();
        }

        /// <summary>
        /// Same framing as the base ParseData, but it does one phase per step and yields after
        /// each, so a burst of packets is spread over several host steps. It ends when the buffer
        /// lacks a full header or body.
        /// </summary>
        private System.Collections.IEnumerator ParseData()
        {
            while (true)
            {
                if (packetHeaderLength > 0 && nextPacketLength == 0)
                {
                    lock (recieveStream)
                    {
                        if (recieveStream.Length >= packetHeaderLength)
                        {
                            recieveStream.Position = 0;
                            nextPacketLength = recieveReader.ReadUInt16();
                            recieveData = recieveReader.ReadBytes((int)recieveStream.Length - packetHeaderLength);
                            recieveStream.SetLength(0);
                            recieveStream.Write(recieveData, 0, recieveData.Length);
                            if (recieveStream.Capacity > recieveStream.Length)
                                recieveStream.Capacity = (int)recieveStream.Length;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                else if (packetHeaderLength == 0)
                {
                    lock (recieveStream)
                    {
                        if (recieveStream.Length > 0) DispatchOnReceivePacket(recieveStream.ToArray());
                        recieveStream.SetLength(0);
                    }
                    break;
                }
                else
                {
                    lock (recieveStream)
                    {
                        if (recieveStream.Length >= nextPacketLength)
                        {
                            recieveStream.Position = 0;
                            recieveData = recieveReader.ReadBytes(nextPacketLength);
                            DispatchOnReceivePacket(recieveData);

                            if (recieveStream.Length > nextPacketLength)
                            {
                                recieveData = recieveReader.ReadBytes((int)recieveStream.Length - nextPacketLength);
                                recieveStream.SetLength(0);
                                recieveStream.Write(recieveData, 0, recieveData.Length);
                                if (recieveStream.Capacity > recieveStream.Length)
                                    recieveStream.Capacity = (int)recieveStream.Length;
                            }
                            else
                            {
                                //blockとかの関係で遅延がおきてきた時残ってるbyte[]削除されない
                                recieveStream.SetLength(0);
                            }
                            nextPacketLength = 0;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                yield return null;
            }
        }

        /// <summary>
        /// Stands in for the parse thread when a host steps it. Each step runs ParseData as a
        /// nested enumerator. Once a close has set wasDisconnect, it raises onDisconnect directly
        /// and ends.
        /// </summary>
        public System.Collections.IEnumerator ParseDataProcess()
        {
            while (true)
            {
                //環境によって接続不可能エラーが発生し、パケットバッファが確保できないことがある。
                //サーバーが落ちているか正しいIPか?環境側にブロックされているかも?
                if (wasDisconnect)
                {
                    DispatchDisconnectEvent(closeErrorType);
                    wasDisconnect = false;
                    break;
                }
                if (recieveStream != null)
                {
                    // The ParseData enumerator is handed to whatever drives this coroutine, to be
                    // run.
                    yield return ParseData();
                }
                yield return null;
            }
        }

        protected override void DispatchDisconnectEvent(object errorType)
        {
            // There are no threads to wait for, so the reason is reported immediately.
            DispatchOnDisconnect(closeErrorType);
        }

        //クライアント側から任意のタイミングでソケットを切断したい時に利用
        public override void CloseSocket(SocketErrorTypes errorType)
        {
            // Only the stream lock is taken and no thread is aborted; a pending Connecting
            // enumerator stops on its next step because wasDisconnect is set.
            lock (recieveStream)
            {
                ConsoleDebug("CloseSocket " + errorType);

                wasDisconnect = true;
                closeErrorType = errorType;

                if (socket != null)
                {
                    try
                    {
                        socket.Close();
                    }
                    catch { }
                    socket = null;
                    nextPacketLength = 0;
                }
            }
        }
    }
}
