/*
 * Implements a client for an IPT server over a single IPv4 TCP socket, exposing an opened meter
 * connection as a byte Stream. Login connects, sends a public or scrambled login request and
 * starts an asynchronous receive loop. ReceiveCallback feeds bytes to the input decoder, and
 * ProcessData splits them into commands, routed by HandleIptCommand to per-message handlers, and
 * data frames, which HandleData queues in a ring buffer for Read. Blocking requests such as Login,
 * Connect, RegisterPushTarget, GetConnectedDevices and Disconnect share one wait handle: the
 * caller creates it, sends, and waits, while the handler on the receive thread stores the result
 * and sets it. State moves Unconnected → Linked (after login) → Connected (meter link open), so
 * Login must come first, and a timer sends periodic watchdog messages while logged in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using DRATEVEX.Common.Utils;
using DRATEVEX.Metering.Ipt.Common;
using DRATEVEX.Metering.Ipt.Common.Messages;
using NLog;
using LogManager = NLog.LogManager;

// ReSharper disable ParameterHidesMember

namespace DRATEVEX.Metering.Ipt.Client
{
    /// <summary>
    /// Reads come only from decoded data frames and writes are sent as encoded data frames, so the
    /// Stream works only while a meter connection is open; seeking and resizing are not supported.
    /// </summary>
    public class IptClient : Stream
    {
        /// <summary>
        /// Holds up to 4096 received payload bytes between the receive thread and Read; when it is
        /// full the receive thread blocks in HandleData until a reader frees space.
        /// </summary>
        private readonly RingBuffer inputBuffer = new RingBuffer(4096);
        /// <summary>
        /// Handshake between the blocked receive thread and readers: HandleData resets it before
        /// buffering, and every Read or ReadByte sets it to signal that space may be free.
        /// </summary>
        private readonly ManualResetEvent continueReceiveData = new ManualResetEvent(false);
        private readonly IptOutputEncoder outputEncoder = new IptOutputEncoder();
        private readonly IptInputDecoder inputDecoder = new IptInputDecoder(true);
        /// <summary>
        /// Socket timeouts in milliseconds, applied when Login creates the socket and again
        /// whenever the properties change while a socket exists.
        /// </summary>
        private int readTimeout = 30000;
        private int writeTimeout = 30000;

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Serializes whole frames sent by callers, the watchdog timer and the receive thread so
        /// their bytes never interleave; Monitor locks are reentrant, so the nested lock taken by
        /// Send under Write or SendIptMessage is allowed.
        /// </summary>
        private readonly object socketLock = new object();
        /// <summary>
        /// Guards creation and disposal of the watchdog timer so Login and StopWatchdogTimer cannot
        /// race on the field.
        /// </summary>
        private readonly object watchdogTimerLock = new object();
        /// <summary>
        /// Reused by every BeginReceive; this is safe only because the next receive is posted after
        /// the previous chunk has been fully processed.
        /// </summary>
        private readonly byte[] recvBuffer = new byte[512];

        private Socket socket = null;

        private Timer watchdogTimer = null;

        /// <summary>
        /// Non-null only while a caller waits for a reply; handlers for login, connection-open,
        /// device-list and push-register responses treat a reply with no waiter as a protocol error
        /// and return false, which closes the socket.
        /// </summary>
        private ManualResetEvent commandResponseReceivedEvent = null;

        private PushTarget pushTarget = null;

        /// <summary>
        /// Written by handlers on the receive thread and read by the waiting caller after the event
        /// fires; initial values stand for "no answer yet".
        /// </summary>
        private LoginResponseTag lastLoginResponse = LoginResponseTag.Unknown;
        private ConnectionOpenResponseTag lastConnectionOpenResponseTag = ConnectionOpenResponseTag.ConnectionFailed;
        private PushTargetRegisterResponseTag lastPushTargetRegisterResponseTag = PushTargetRegisterResponseTag.Unknown;

        /// <summary>
        /// At most one outgoing push transfer exists; it is cleared by its own completion callback
        /// or failed and cleared by CloseSocket.
        /// </summary>
        private PushChannel outgoingPushChannel = null;

        private ClientState currentState;

        /// <summary>
        /// Filled by HandleConnectedDeviceResponse and handed over once by GetConnectedDevices,
        /// which clears it.
        /// </summary>
        private List<ConnectedDeviceResponse.DeviceInfo> connectedDeviceList;

        public ConnectionRequestDelegate OnConnectionRequest { get; set; }

        public DataReceivedDelegate OnDataReceived { get; set; }

        public StateChangedDelegate OnStateChanged { get; set; }

        public ClientState CurrentState
        {
            get => currentState;

            // Assigning the current value fires nothing; otherwise OnStateChanged runs
            // synchronously on whichever thread changed the state, including the receive thread.
            private set
            {
                if (currentState == value)
                {
                    return;
                }

                var oldState = currentState;
                currentState = value;
                OnStateChanged?.Invoke(value, oldState);
            }
        }

        /// <summary>
        /// True for Linked or Connected, but only while a socket still exists.
        /// </summary>
        public bool IsLinked
        {
            get
            {
                if (CurrentState != ClientState.Linked && CurrentState != ClientState.Connected)
                {
                    return false;
                }
                if (socket == null)
                {
                    return false;
                }
                return true;
            }
        }

        public bool IsConnected
        {
            get
            {
                if (CurrentState != ClientState.Connected)
                {
                    return false;
                }
                if (socket == null)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Reports 0 when there is no socket or its local endpoint is not an IPEndPoint.
        /// </summary>
        public int SourcePort => socket == null ? 0 : (socket.LocalEndPoint as IPEndPoint)?.Port ?? 0;
        public string AccountName { get; private set; }
        public TimeSpan ReactionTime { get; private set; }
        public string DeviceSoftwareVersion { get; set; }
        public string DeviceIdentifier { get; set; }
        public string Address { get; private set; }

        /// <summary>
        /// The field already defaults to Unconnected, so this assignment does not raise
        /// OnStateChanged.
        /// </summary>
        public IptClient()
        {
            ReactionTime = TimeSpan.Zero;
            CurrentState = ClientState.Unconnected;
            RequestTimeout = TimeSpan.FromSeconds(60);
        }

        /// <summary>
        /// Closing the Stream only logs out; the socket itself is closed later by the receive path
        /// once a non-login command arrives in the Unconnected state.
        /// </summary>
        public override void Close()
        {
            Logout();
        }

        /// <summary>
        ///     Logs in on a IPT server.
        /// </summary>
        /// <param name="server">Address of the IPT server.</param>
        /// <param name="account">IPT account name.</param>
        /// <param name="password">IPT account password.</param>
        /// <param name="alternativeWatchdogInterval">If none-zero, overrides the default minimum watchdog interval to minimize chances to be logged out.</param>
        /// <returns></returns>
        public LoginResponseTag Login(IPEndPoint server, string account, string password,
            uint alternativeWatchdogInterval = 0)
        {
            return Login(server, account, password, false, null, alternativeWatchdogInterval);
        }

        /// <summary>
        ///     Logs in on a IPT server with a scramble key.
        /// </summary>
        /// <param name="server">Address of the IPT server.</param>
        /// <param name="account">IPT account name.</param>
        /// <param name="password">IPT account password.</param>
        /// <param name="alternativeWatchdogInterval">If none-zero, overrides the default minimum watchdog interval to minimize chances to be logged out.</param>
        /// <returns></returns>
        public LoginResponseTag ScrambledLogin(IPEndPoint server, string account, string password,
            uint alternativeWatchdogInterval = 0)
        {
            return Login(server, account, password, true, null, alternativeWatchdogInterval);
        }

        /// <summary>
        ///     Logs in on a IPT server with a scramble key.
        /// </summary>
        /// <param name="server">Address of the IPT server.</param>
        /// <param name="account">IPT account name.</param>
        /// <param name="password">IPT account password.</param>
        /// <param name="localEndpoint">If not null, defines the local port and address used to connect with the server.</param>
        /// <param name="alternativeWatchdogInterval">If none-zero, overrides the default minimum watchdog interval to minimize chances to be logged out.</param>
        /// <returns></returns>
        public LoginResponseTag ScrambledLogin(IPEndPoint server, string account, string password,
            IPEndPoint localEndpoint, uint alternativeWatchdogInterval = 0)
        {
            return Login(server, account, password, true, localEndpoint, alternativeWatchdogInterval);
        }

        /// <summary>
        ///     Logs in on a IPT server with a configurable scramble key.
        /// </summary>
        /// <param name="server">Address of the IPT server.</param>
        /// <param name="account">IPT account name.</param>
        /// <param name="password">IPT account password.</param>
        /// <param name="scrambled">True if the scramble key should used.</param>
        /// <param name="localEndpoint">If not null, defines the local port and address used to connect with the server.</param>
        /// <param name="alternativeWatchdogInterval">If none-zero, overrides the default minimum watchdog interval to minimize chances to be logged out.</param>
        /// <returns></returns>
        public LoginResponseTag Login(IPEndPoint server, string account, string password, bool scrambled,
            IPEndPoint localEndpoint, uint alternativeWatchdogInterval = 0)
        {
            // Reset so that a timeout with no reply leaves Unknown, which is not Success, and the
            // socket is closed below.
            lastLoginResponse = LoginResponseTag.Unknown;

            // Discard buffered data and codec state, including any scramble key, left over from a
            // previous session.
            inputBuffer.Clear();
            inputDecoder.Reset();
            outputEncoder.Reset();

            Address = server.ToString();

            // The socket is always IPv4, so server and localEndpoint must be IPv4 endpoints.
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp)
            {
                ReceiveTimeout = readTimeout,
                SendTimeout = writeTimeout
            };

            // Binding has to happen before Connect to fix the local address and port.
            if (localEndpoint != null)
            {
                socket.Bind(localEndpoint);
            }
            socket.Connect(server);

            if (scrambled)
            {
                SendScrambledLoginRequest(account, password);
            } else
            {
                SendIptMessage(new PublicLoginRequest(account, password));
            }

            // Created before BeginReceive is called, so the login-response handler, which only
            // runs from the receive callback, always finds a waiter.
            commandResponseReceivedEvent = new ManualResetEvent(false);

            var receiveSocket = socket;
            if (receiveSocket == null)
            {
                throw new InvalidOperationException("Failed to login to IPT master: socket was closed.");
            }
            receiveSocket.BeginReceive(recvBuffer, 0, recvBuffer.Length, SocketFlags.None, ReceiveCallback, null);

            // The wait result is not checked; a timeout is detected through lastLoginResponse
            // still being Unknown.
            commandResponseReceivedEvent.WaitOne(RequestTimeout);
            commandResponseReceivedEvent = null;

            if (lastLoginResponse != LoginResponseTag.Success)
            {
                CloseSocket();
                return lastLoginResponse;
            }

            // Overrides the interval taken from the login response, which is in minutes, with a
            // value in seconds: a reply of 5 gives 5 minutes, while passing 120 here gives 2
            // minutes.
            if (alternativeWatchdogInterval != 0)
            {
                ReactionTime = TimeSpan.FromSeconds(alternativeWatchdogInterval);
            }

            lock (watchdogTimerLock)
            {
                if (ReactionTime.TotalSeconds > 0)
                {
                    // The first watchdog message is sent immediately (due time zero), then one
                    // every ReactionTime; with a zero ReactionTime no timer is started.
                    watchdogTimer = new Timer(SendWatchdogResponse, null, TimeSpan.Zero,
                        ReactionTime);
                }
            }

            // Set only after a successful login.
            AccountName = account;

            return lastLoginResponse;
        }

        /// <summary>
        /// Registers one named receiver for incoming push data; a later call replaces pushTarget,
        /// so only the latest target gets data.
        /// </summary>
        public bool RegisterPushTarget(string targetName, PushDataReceivedDelegate pushDataReceivedDelegate)
        {
            if (pushDataReceivedDelegate == null)
            {
                throw new ArgumentNullException(nameof(pushDataReceivedDelegate));
            }

            if (string.IsNullOrWhiteSpace(targetName))
            {
                throw new ArgumentException(nameof(targetName));
            }

            // Assigned before sending so the response handler can attach the channel number to it,
            // or clear it on rejection.
            pushTarget = new PushTarget(targetName, pushDataReceivedDelegate);

            commandResponseReceivedEvent = new ManualResetEvent(false);
            SendIptMessage(new PushTargetRegisterRequest(targetName, 1440, 1));
            if (!commandResponseReceivedEvent.WaitOne(RequestTimeout))
            {
                return false;
            }

            commandResponseReceivedEvent = null;

            return lastPushTargetRegisterResponseTag == PushTargetRegisterResponseTag.Success;
        }

        /// <summary>
        /// Waits up to a fixed 300 seconds instead of RequestTimeout; on timeout or when no list
        /// arrived it returns a new empty list rather than null.
        /// </summary>
        public List<ConnectedDeviceResponse.DeviceInfo> GetConnectedDevices(string filter)
        {
            commandResponseReceivedEvent = new ManualResetEvent(false);
            SendIptMessage(new ConnectedDevicesRequest { DeviceIdentFilter = filter });

            if (!commandResponseReceivedEvent.WaitOne(TimeSpan.FromSeconds(300)))
            {
                commandResponseReceivedEvent = null;
                return new List<ConnectedDeviceResponse.DeviceInfo>();
            }

            commandResponseReceivedEvent = null;

            if (connectedDeviceList == null)
            {
                return new List<ConnectedDeviceResponse.DeviceInfo>();
            }

            // Hands over the list and clears the field so the next call cannot return a stale
            // result.
            var deviceInfos = connectedDeviceList;
            connectedDeviceList = null;
            return deviceInfos;
        }

        /// <summary>
        /// Silently does nothing for null or empty data or when not logged in; no reply is awaited.
        /// </summary>
        public void SendLivePushData(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return;
            }

            if (CurrentState == ClientState.Unconnected)
            {
                return;
            }

            SendIptMessage(new LivePushResponse { Data = data });
        }

        /// <summary>
        /// Returns false for a blank target, null or empty data, or when a transfer is already
        /// running; throws only when not logged in. Reading data.Length requires a stream that
        /// supports Length.
        /// </summary>
        public bool SendPushData(string targetName, Stream data, PushFinished pushFinishedDelegate)
        {
            if (string.IsNullOrWhiteSpace(targetName))
            {
                return false;
            }

            if (data == null || data.Length == 0)
            {
                return false;
            }

            if (CurrentState == ClientState.Unconnected)
            {
                throw new InvalidOperationException(
                    $"Failed to send push data for {targetName}: IPT connection must be in linked or connected state, current state = {CurrentState}");
            }

            if (outgoingPushChannel != null)
            {
                return false;
            }

            // The completion callback clears the channel before invoking the caller's delegate, so
            // the delegate may start a new push at once.
            outgoingPushChannel = new PushChannel(targetName, data, success =>
            {
                outgoingPushChannel = null;
                pushFinishedDelegate?.Invoke(success);
            });

            // Only the first message is sent here; later ones are sent from the open-response and
            // transfer-response handlers whenever the channel says to continue.
            SendIptMessage(outgoingPushChannel.NextMessage());

            return true;
        }

        /// <summary>
        ///     Tries to connect to an addressed meter
        /// </summary>
        /// <param name="targetAddress">Address of the meter</param>
        /// <returns></returns>
        public ConnectionOpenResponseTag Connect(string targetAddress)
        {
            if (CurrentState != ClientState.Linked)
            {
                throw new InvalidOperationException(
                    $"Failed to connect to {targetAddress}: IPT connection must be in linked state, current state = {CurrentState}");
            }

            lastConnectionOpenResponseTag = ConnectionOpenResponseTag.ConnectionFailed;

            commandResponseReceivedEvent = new ManualResetEvent(false);
            SendIptMessage(new ConnectionOpenRequest(targetAddress));
            if (!commandResponseReceivedEvent.WaitOne(RequestTimeout))
            {
                Console.WriteLine($"{targetAddress} -> connect timeout");
            }
            commandResponseReceivedEvent = null;

            return lastConnectionOpenResponseTag;
        }

        /// <summary>
        /// Sends the logout message, marks the session Unconnected and stops the watchdog; calling
        /// it again is a no-op.
        /// </summary>
        public void Logout()
        {
            if (CurrentState == ClientState.Unconnected)
            {
                return;
            }

            SendIptMessage(new LogoutResponse());

            CurrentState = ClientState.Unconnected;
            StopWatchdogTimer();
        }

        /// <summary>
        /// Only acts while Connected; it waits for the server's close response and returns to
        /// Linked even if the wait times out.
        /// </summary>
        public void Disconnect()
        {
            if (CurrentState != ClientState.Connected)
            {
                return;
            }

            commandResponseReceivedEvent = new ManualResetEvent(false);
            SendIptMessage(new ConnectionCloseRequest());
            commandResponseReceivedEvent.WaitOne(RequestTimeout);
            commandResponseReceivedEvent = null;

            CurrentState = ClientState.Linked;
        }

        public override void Flush() { }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Throws unless Connected; after taking bytes it wakes a receive thread that may be
        /// waiting for buffer space.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (CurrentState != ClientState.Connected)
            {
                throw new InvalidOperationException("IPT client stream isn't connected");
            }
            var ret = inputBuffer.Read(buffer, offset, count);
            continueReceiveData.Set();
            return ret;
        }

        public override int ReadByte()
        {
            if (CurrentState != ClientState.Connected)
            {
                throw new InvalidOperationException("IPT client stream isn't connected");
            }
            var ret = inputBuffer.ReadByte();
            continueReceiveData.Set();
            return ret;
        }

        /// <summary>
        /// Each call becomes one encoded data frame; a zero count sends nothing.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            if (CurrentState != ClientState.Connected)
            {
                throw new InvalidOperationException("IPT client stream isn't connected");
            }

            if (count == 0)
            {
                return;
            }

            lock (socketLock)
            {
                Send(outputEncoder.EncodeData(buffer, offset, count));
            }
        }

        /// <summary>
        /// Socket.Send may accept fewer bytes than asked, so it loops: for a 1000-byte frame that
        /// first sends 600, the next call sends the remaining 400 from offset 600. A
        /// SocketException closes the session and is rethrown to the caller.
        /// </summary>
        private void Send(byte[] buffer)
        {
            lock (socketLock)
            {
                try
                {
                    var bytes = 0;
                    while (bytes < buffer.Length)
                    {
                        bytes += socket.Send(buffer, bytes, buffer.Length - bytes, SocketFlags.None);
                    }
                }
                catch (SocketException se)
                {
                    Logger.Error("Send failed: {0} ({1})", se.Message, se.ErrorCode);
                    CloseSocket();
                    throw;
                }
            }
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => true;

        /// <summary>
        /// Reports unread buffered bytes; Position always reads 0 and ignores writes.
        /// </summary>
        public override long Length => inputBuffer.BytesToRead;

        public override long Position
        {
            get { return 0; }
            set { }
        }

        /// <summary>
        /// Also updates the live socket so a new value takes effect without reconnecting.
        /// </summary>
        public override int ReadTimeout
        {
            get => readTimeout;
            set
            {
                readTimeout = value;
                if (socket != null)
                {
                    socket.ReceiveTimeout = value;
                }
            }
        }

        public override int WriteTimeout
        {
            get => writeTimeout;
            set
            {
                writeTimeout = value;
                if (socket != null)
                {
                    socket.SendTimeout = value;
                }
            }
        }

        /// <summary>
        /// Wait limit for Login, RegisterPushTarget, Connect and Disconnect; defaults to 60 seconds
        /// in the constructor.
        /// </summary>
        public TimeSpan RequestTimeout { get; set; }

        /// <summary>
        /// A fresh random key travels inside the login request itself. The request is encoded
        /// before the key is given to the encoder and decoder, so only later traffic uses it.
        /// </summary>
        private void SendScrambledLoginRequest(string account, string password)
        {
            var scrambleKey = InitScrambleKey();
            var buf = outputEncoder.EncodeMessage(new ScrambledLoginRequest(account, password, scrambleKey));

            inputDecoder.ScrambleKey = scrambleKey;
            outputEncoder.ScrambleKey = scrambleKey;

            // scramble the packet behind the header for transfer (placeholder key, 32 bytes)
            var key = new byte[32];

            var j = 0;
            // Each byte after the header is XORed with the 32-byte key, cycling: with 40 payload
            // bytes, bytes 0–31 use key[0..31] and bytes 32–39 use key[0..7]. The header stays
            // readable.
            for (var i = Header.Size; i < buf.Length; i++)
            {
                buf[i] = (byte)(buf[i] ^ key[j++]);
                if (j >= key.Length)
                {
                    j = 0;
                }
            }

            Send(buf);
        }

        /// <summary>
        /// Does nothing once CloseSocket has cleared the socket, so handlers and the timer can call
        /// it after a disconnect without throwing.
        /// </summary>
        private void SendIptMessage(IptMessage msg)
        {
            if (socket == null)
            {
                return;
            }

            Logger.Debug("Sending: " + msg);
            lock (socketLock)
            {
                Send(outputEncoder.EncodeMessage(msg));
            }
        }

        /// <summary>
        /// 32 bytes from the platform's cryptographic random number generator.
        /// </summary>
        private static byte[] InitScrambleKey()
        {
            var key = new byte[32];

            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(key);
            }

            return key;
        }

        /// <summary>
        /// Runs on a thread-pool thread. Only one receive is outstanding at a time because the next
        /// BeginReceive is posted only after the current chunk has been decoded and handled.
        /// </summary>
        private void ReceiveCallback(IAsyncResult ar)
        {
            if (socket == null)
            {
                return;
            }
            var bytesRead = 0;
            try
            {
                var receiveSocket = socket;
                if (receiveSocket != null)
                {
                    bytesRead = receiveSocket.EndReceive(ar);
                }
            }
            catch (SocketException se)
            {
                Logger.Error("Receive failed: {0} ({1})", se.Message, se.ErrorCode);
                CloseSocket();
                return;
            }
            catch (ObjectDisposedException)
            {
                return;
            }
            catch (Exception e)
            {
                Logger.Error("Receive failed: {0} ({1})", e.Message);
                CloseSocket();
                return;
            }

            // A zero-byte read means the peer closed the connection, so the session is closed.
            if (bytesRead > 0)
            {
                inputDecoder.SetData(recvBuffer, 0, bytesRead);

                // False means a decode error, a handler error or a protocol violation; the whole
                // session is then dropped.
                if (!ProcessData())
                {
                    CloseSocket();
                    return;
                }

                try
                {
                    socket?.BeginReceive(recvBuffer, 0, recvBuffer.Length, SocketFlags.None, ReceiveCallback, null);
                }
                catch (SocketException se)
                {
                    Logger.Error("Exception at close: {0} ({1})", se.Message, se.ErrorCode);
                }
                catch (Exception)
                {
                    CloseSocket();
                }
            } else
            {
                CloseSocket();
            }
        }

        /// <summary>
        /// Marks the session Unconnected first so Read, Write and further commands are refused,
        /// stops the watchdog and fails any running push through its failure callback. It then
        /// shuts the socket down; repeated calls find no socket and only repeat the state work.
        /// </summary>
        private void CloseSocket()
        {
            CurrentState = ClientState.Unconnected;
            StopWatchdogTimer();

            if (outgoingPushChannel != null)
            {
                outgoingPushChannel.OnFailure();
                outgoingPushChannel = null;
            }

            try
            {
                var closingSocket = socket;
                if (closingSocket != null)
                {
                    closingSocket.Shutdown(SocketShutdown.Both);
                    closingSocket.Close();
                }
            }
            catch (SocketException se)
            {
                Logger.Error("Exception at close: {0} ({1})", se.Message, se.ErrorCode);
            }
            catch (ObjectDisposedException)
            {
            }

            // Clearing the field turns later SendIptMessage calls into no-ops and stops the
            // receive loop from posting another receive.
            socket = null;
        }

        /// <summary>
        /// Drains every complete command or data frame from the decoder until it needs more bytes.
        /// Any exception, including ArgumentOutOfRangeException thrown by handlers for unexpected
        /// states, becomes false.
        /// </summary>
        private bool ProcessData()
        {
            while (true)
            {
                IptInputDecoder.DecoderResult result;
                try
                {
                    result = inputDecoder.Decode();
                }
                catch (Exception)
                {
                    return false;
                }

                try
                {
                    switch (result.Type)
                    {
                        case IptInputDecoder.ResultType.Command:
                            if (!HandleIptCommand(result.Data))
                            {
                                return false;
                            }
                            break;

                        case IptInputDecoder.ResultType.Data:
                            if (!HandleData(result.Data)) return false;
                            break;

                        case IptInputDecoder.ResultType.NeedsMoreData:
                        case IptInputDecoder.ResultType.Finish:
                        {
                            return true;
                        }

                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// WriteBuffer reports how many bytes it stored, and offset advances by that amount. The
        /// wait has no timeout, so while the buffer stays full no further frames, watchdog requests
        /// included, are processed.
        /// </summary>
        private bool HandleData(MemoryStream data)
        {
            var offset = 0;
            // Reset before copying so an old Set from a reader cannot let the loop skip a needed
            // wait.
            continueReceiveData.Reset();
            while (offset < data.Length)
            {
                offset += inputBuffer.WriteBuffer(data.GetBuffer(), offset, (int)(data.Length - offset));
                if (inputBuffer.BytesFree == 0 && data.Length - offset > 0)
                {
                    continueReceiveData.WaitOne();
                }
            }

            // Called once per data frame after all of its bytes are buffered; a false return asks
            // the server to close the meter connection.
            if (OnDataReceived != null)
            {
                if (!OnDataReceived(this))
                {
                    SendIptMessage(new ConnectionCloseRequest());
                }
            }
            return true;
        }

        /// <summary>
        /// Parses the header first, then builds the typed message from the rest of the stream and
        /// copies the header's sequence number into it so replies can echo it.
        /// </summary>
        private bool HandleIptCommand(MemoryStream data)
        {
            var header = Header.Read(data);

            // Before login completes, any command other than a login response is a protocol
            // violation and closes the session.
            if (CurrentState == ClientState.Unconnected
                && header.Tag != CommandTag.PublicLoginResponse
                && header.Tag != CommandTag.ScrambledLoginResponse)
            {
                return false;
            }

            switch (header.Tag)
            {
                case CommandTag.PublicLoginResponse:
                    return HandlePublicLoginResponse(new PublicLoginResponse(data) { SequenceNumber = header.SequenceNumber });

                case CommandTag.ScrambledLoginResponse:
                    return HandleScrambledLoginResponse(new ScrambledLoginResponse(data) { SequenceNumber = header.SequenceNumber });

                case CommandTag.ConnectionOpenRequest:
                    return HandleConnectionOpenRequest(new ConnectionOpenRequest(data) { SequenceNumber = header.SequenceNumber });

                case CommandTag.ConnectionOpenResponse:
                    return HandleConnectionOpenResponse(new ConnectionOpenResponse(data) { SequenceNumber = header.SequenceNumber });

                case CommandTag.DeviceIdentifierRequest:
                    return HandleDeviceIdentifierRequest(new DeviceIdentifierRequest(data) { SequenceNumber = header.SequenceNumber });

                case CommandTag.DeviceSoftwareRequest:
                    return HandleDeviceSoftwareRequest(new DeviceSoftwareRequest(data) { SequenceNumber = header.SequenceNumber });

                case CommandTag.ConnectionCloseResponse:
                    return HandleConnectionCloseResponse(new ConnectionCloseResponse(data) { SequenceNumber = header.SequenceNumber });

                case CommandTag.ConnectionCloseRequest:
                    return HandleConnectionCloseRequest(new ConnectionCloseRequest(data) { SequenceNumber = header.SequenceNumber });

                case CommandTag.PushChannelOpenResponse:
                    return HandlePushChannelOpenResponse(new PushChannelOpenResponse(data) { SequenceNumber = header.SequenceNumber });

                case CommandTag.PushChannelCloseResponse:
                    return HandlePushChannelCloseResponse(new PushChannelCloseResponse(data) { SequenceNumber = header.SequenceNumber });

                case CommandTag.PushDataTransferResponse:
                    return HandlePushDataTransferResponse(new PushDataTransferResponse(data) { SequenceNumber = header.SequenceNumber });

                case CommandTag.PushDataTransferRequest:
                    return HandlePushDataTransferRequest(new PushDataTransferRequest(data) { SequenceNumber = header.SequenceNumber });

                case CommandTag.ConnectedDeviceResponse:
                    return HandleConnectedDeviceResponse(new ConnectedDeviceResponse(data) { SequenceNumber = header.SequenceNumber });

                case CommandTag.WtgResponse:
                    Logger.Debug("Received: WtgResponse");
                    return true;

                // Answered at once with the request's sequence number, separately from the
                // periodic timer messages.
                case CommandTag.WtgRequest:
                    SendIptMessage(new WatchdogResponse(header.SequenceNumber));
                    return true;

                case CommandTag.PushTargetRegisterResponse:
                    return HandlePushTargetRegisterResponse(new PushTargetRegisterResponse(data) { SequenceNumber = header.SequenceNumber });

                case CommandTag.ProtocolVersionRequest:
                    SendIptMessage(new ProtocolVersionResponse(header.SequenceNumber));
                    return true;
            }

            // Unknown tags are answered with the tag and sequence number, and the session stays
            // open.
            Logger.Info("Received: Unknown command: {0:X4}", (ushort)header.Tag);
            SendIptMessage(new UnknownCommandResponse(header.SequenceNumber, header.Tag));
            return true;
        }

        /// <summary>
        /// A device list with no waiting GetConnectedDevices call is treated as a protocol error.
        /// </summary>
        private bool HandleConnectedDeviceResponse(ConnectedDeviceResponse msg)
        {
            Logger.Debug("Received: " + msg);

            if (commandResponseReceivedEvent == null)
            {
                return false;
            }

            connectedDeviceList = msg.Devices;

            commandResponseReceivedEvent.Set();
            return true;
        }

        /// <summary>
        /// On success the channel number is stored so incoming push data can be matched to this
        /// target; on rejection the target is dropped and later pushes are refused.
        /// </summary>
        private bool HandlePushTargetRegisterResponse(PushTargetRegisterResponse msg)
        {
            Logger.Debug("Received: " + msg);

            if (commandResponseReceivedEvent == null)
            {
                return false;
            }

            lastPushTargetRegisterResponseTag = msg.Response;

            if (msg.Response == PushTargetRegisterResponseTag.Success)
            {
                if (pushTarget == null)
                {
                    commandResponseReceivedEvent.Set();
                    return true;
                }
                pushTarget.ChannelNumber = msg.ChannelNumber;
            } else
            {
                pushTarget = null;
            }

            commandResponseReceivedEvent.Set();
            return true;
        }

        /// <summary>
        /// Push data is refused with SequenceInvalid when no target is registered or the channel
        /// differs; otherwise it is delivered to the target and acknowledged. Every reply carries
        /// the Final status.
        /// </summary>
        private bool HandlePushDataTransferRequest(PushDataTransferRequest msg)
        {
            Logger.Debug("Received: " + msg);

            if (pushTarget == null)
            {
                SendIptMessage(new PushDataTransferResponse(msg.SequenceNumber,
                    PushDataTransferResponseTag.SequenceInvalid, msg.ChannelNumber, msg.DataSourceId,
                    msg.BlockNumber, PushDataTransferStatus.Final));
                return true;
            }

            if (pushTarget.ChannelNumber != msg.ChannelNumber)
            {
                SendIptMessage(new PushDataTransferResponse(msg.SequenceNumber,
                    PushDataTransferResponseTag.SequenceInvalid, msg.ChannelNumber, msg.DataSourceId,
                    msg.BlockNumber, PushDataTransferStatus.Final));
                return true;
            }

            pushTarget.OnPushDataTransferRequest(msg);

            SendIptMessage(new PushDataTransferResponse(msg.SequenceNumber,
                PushDataTransferResponseTag.Success, msg.ChannelNumber, msg.DataSourceId,
                msg.BlockNumber, PushDataTransferStatus.Final));
            return true;
        }

        /// <summary>
        /// The channel decides from each acknowledgement whether another message follows;
        /// acknowledgements with no active transfer are ignored.
        /// </summary>
        private bool HandlePushDataTransferResponse(PushDataTransferResponse msg)
        {
            Logger.Debug("Received: " + msg);

            if (outgoingPushChannel == null)
            {
                return true;
            }

            var continueSending = outgoingPushChannel.OnPushDataTransferResponse(msg);
            if (continueSending)
            {
                SendIptMessage(outgoingPushChannel.NextMessage());
            }
            return true;
        }

        /// <summary>
        /// Passed to the channel, which is expected to finish the transfer through its completion
        /// callback.
        /// </summary>
        private bool HandlePushChannelCloseResponse(PushChannelCloseResponse msg)
        {
            Logger.Debug("Received: " + msg);

            if (outgoingPushChannel == null)
            {
                return true;
            }

            outgoingPushChannel.OnPushChannelCloseResponse(msg);
            return true;
        }

        private bool HandlePushChannelOpenResponse(PushChannelOpenResponse msg)
        {
            Logger.Debug("Received: " + msg);

            if (outgoingPushChannel == null)
            {
                return true;
            }

            var continueSending = outgoingPushChannel.OnPushChannelOpenResponse(msg);
            if (continueSending)
            {
                SendIptMessage(outgoingPushChannel.NextMessage());
            }
            return true;
        }

        /// <summary>
        /// A server-initiated close while Connected drops back to Linked and confirms; while Linked
        /// it is ignored. Unconnected never reaches this point because HandleIptCommand filters it
        /// out.
        /// </summary>
        private bool HandleConnectionCloseRequest(ConnectionCloseRequest msg)
        {
            Logger.Debug("Received: " + msg);

            switch (CurrentState)
            {
                case ClientState.Linked:
                    return true;

                case ClientState.Connected:
                    CurrentState = ClientState.Linked;
                    SendIptMessage(new ConnectionCloseResponse(msg.SequenceNumber));
                    return true;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// If Disconnect is waiting, it is woken and sets Linked itself; an unrequested close
        /// response moves to Linked here.
        /// </summary>
        private bool HandleConnectionCloseResponse(ConnectionCloseResponse msg)
        {
            Logger.Debug("Received: " + msg);

            switch (CurrentState)
            {
                case ClientState.Linked:
                    return true;

                case ClientState.Connected:
                    if (commandResponseReceivedEvent == null)
                    {
                        CurrentState = ClientState.Linked;
                        return true;
                    }
                    commandResponseReceivedEvent.Set();
                    return true;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Without a configured version, the request is answered as an unknown command.
        /// </summary>
        private bool HandleDeviceSoftwareRequest(DeviceSoftwareRequest msg)
        {
            Logger.Debug("Received: " + msg);

            if (DeviceSoftwareVersion != null)
            {
                SendIptMessage(new DeviceSoftwareResponse(msg.SequenceNumber, DeviceSoftwareVersion));
            } else
            {
                SendIptMessage(new UnknownCommandResponse(msg.SequenceNumber, CommandTag.DeviceSoftwareRequest));
            }
            return true;
        }

        /// <summary>
        /// Without a configured identifier, the request is answered as an unknown command.
        /// </summary>
        private bool HandleDeviceIdentifierRequest(DeviceIdentifierRequest msg)
        {
            Logger.Debug("Received: " + msg);

            if (DeviceIdentifier != null)
            {
                SendIptMessage(new DeviceIdentifierResponse(msg.SequenceNumber, DeviceIdentifier));
            } else
            {
                SendIptMessage(new UnknownCommandResponse(msg.SequenceNumber, CommandTag.DeviceIdentifierRequest));
            }
            return true;
        }

        /// <summary>
        /// Only a response awaited by Connect is accepted while Linked; Connected is set before the
        /// waiter wakes, so Connect returns with the new state in place.
        /// </summary>
        private bool HandleConnectionOpenResponse(ConnectionOpenResponse msg)
        {
            Logger.Debug("Received: " + msg);

            switch (CurrentState)
            {
                case ClientState.Connected:
                    return true;

                case ClientState.Linked:
                    if (commandResponseReceivedEvent == null)
                    {
                        return false;
                    }

                    if (msg.Response == ConnectionOpenResponseTag.ConnectedSuccessfully)
                    {
                        CurrentState = ClientState.Connected;
                    }

                    lastConnectionOpenResponseTag = msg.Response;
                    commandResponseReceivedEvent.Set();

                    return true;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// While Connected a second request is answered as busy. While Linked, OnConnectionRequest
        /// may veto the request; with no handler every request is accepted. The reply is sent
        /// before the state changes to Connected.
        /// </summary>
        private bool HandleConnectionOpenRequest(ConnectionOpenRequest msg)
        {
            Logger.Debug("Received: " + msg);

            switch (CurrentState)
            {
                case ClientState.Connected:
                    SendIptMessage(new ConnectionOpenResponse(ConnectionOpenResponseTag.IPTClientIsAlreadyBusy) { SequenceNumber = msg.SequenceNumber });
                    return true;

                case ClientState.Linked:
                    if (OnConnectionRequest != null)
                    {
                        if (!OnConnectionRequest(msg.SourceAddress, msg.SubSourceAddress, msg.TargetAddress,
                            msg.SubTargetAddress))
                        {
                            SendIptMessage(
                                new ConnectionOpenResponse(ConnectionOpenResponseTag.ConnectionRequestRejected) { SequenceNumber = msg.SequenceNumber });
                            return true;
                        }
                    }

                    SendIptMessage(new ConnectionOpenResponse(ConnectionOpenResponseTag.ConnectedSuccessfully) { SequenceNumber = msg.SequenceNumber });
                    CurrentState = ClientState.Connected;

                    return true;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// ReactionTime arrives in minutes, so a value of 3 gives a 3-minute watchdog interval.
        /// Only a reply awaited by Login in the Unconnected state counts; repeats after login are
        /// ignored.
        /// </summary>
        private bool HandlePublicLoginResponse(PublicLoginResponse msg)
        {
            Logger.Debug("Received: " + msg);

            switch (CurrentState)
            {
                case ClientState.Unconnected:
                {
                    if (commandResponseReceivedEvent == null)
                    {
                        return false;
                    }
                    ReactionTime = TimeSpan.FromMinutes(msg.ReactionTime);

                    lastLoginResponse = msg.Response;

                    if (msg.Response == LoginResponseTag.Success)
                    {
                        CurrentState = ClientState.Linked;
                    }

                    commandResponseReceivedEvent.Set();

                    return true;
                }

                case ClientState.Linked:
                case ClientState.Connected:
                    return true;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Handled like the public login response: minutes to ReactionTime, Linked on success, and
        /// the waiting Login woken.
        /// </summary>
        private bool HandleScrambledLoginResponse(ScrambledLoginResponse msg)
        {
            Logger.Debug("Received: " + msg);

            switch (CurrentState)
            {
                case ClientState.Unconnected:
                {
                    if (commandResponseReceivedEvent == null)
                    {
                        return false;
                    }
                    ReactionTime = TimeSpan.FromMinutes(msg.ReactionTime);

                    lastLoginResponse = msg.Response;

                    if (msg.Response == LoginResponseTag.Success)
                    {
                        CurrentState = ClientState.Linked;
                    }

                    commandResponseReceivedEvent.Set();

                    return true;
                }

                case ClientState.Linked:
                case ClientState.Connected:
                    return true;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Timer callback; errors are logged rather than thrown, because an unhandled exception on
        /// a timer thread would end the process.
        /// </summary>
        private void SendWatchdogResponse(object state)
        {
            try
            {
                Logger.Info("Sending WatchdogResponse...");
                SendIptMessage(new WatchdogResponse());
            }
            catch (Exception e)
            {
                Logger.Error("Failed to send WatchdogResponse: {0}", e.Message);
            }
        }

        /// <summary>
        /// Sends one watchdog message on demand, outside the timer schedule.
        /// </summary>
        public void Ping()
        {
            SendWatchdogResponse(null);
        }

        /// <summary>
        /// The field is swapped out under the lock before the timer is stopped and disposed, so
        /// repeated or concurrent calls dispose it only once.
        /// </summary>
        private void StopWatchdogTimer()
        {
            lock (watchdogTimerLock)
            {
                var timer = watchdogTimer;
                watchdogTimer = null;

                if (timer != null)
                {
                    timer.Change(Timeout.Infinite, Timeout.Infinite);
                    timer.Dispose();
                }
            }
        }

        /// <summary>
        /// Unconnected: no session. Linked: logged in to the server. Connected: a meter connection
        /// is open and data frames flow through the Stream.
        /// </summary>
        public enum ClientState
        {
            Unconnected,
            Linked,
            Connected
        }

        /// <summary>
        /// Return false to reject the incoming connection with ConnectionRequestRejected.
        /// </summary>
        public delegate bool ConnectionRequestDelegate(string source, string sourceSub, string target,
            string targetSub);

        /// <summary>
        /// Called after each data frame is buffered; return false to send a ConnectionCloseRequest.
        /// </summary>
        public delegate bool DataReceivedDelegate(IptClient client);

        /// <summary>
        /// Receives the new state first, then the previous one.
        /// </summary>
        public delegate void StateChangedDelegate(ClientState newState, ClientState oldState);
    }
}
