// Stand-in for an IP-T master: the server that IP-T clients (IptClient) log in to, which connects them
// with each other and relays pushed data. It speaks the wire format through IptOutputEncoder and IptInputDecoder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DRATEVEX.Metering.Ipt.Common;
using DRATEVEX.Metering.Ipt.Common.Messages;

namespace DRATEVEX.Stubs
{
    /// <summary>
    /// IP-T master on 127.0.0.1: logs clients in (public or scrambled) against the accounts it was given;
    /// opens connections between logged-in clients by account name and relays transparent data both ways;
    /// registers push targets and relays pushed blocks to them; sends watchdog requests and drops clients
    /// that leave one unanswered; lists the logged-in devices for the vendor ConnectedDevicesRequest.
    /// </summary>
    public class IptMaster : IDisposable
    {
        private readonly IDictionary<string, string> accounts;
        private readonly TimeSpan watchdog;
        private readonly TcpListener listener;
        private readonly Timer watchdogTimer;
        private readonly object sync = new object();
        private readonly List<Session> sessions = new List<Session>();
        private readonly List<PushRelay> pushRelays = new List<PushRelay>();
        private uint lastNumber;

        public int Port { get; }

        /// <param name="port">TCP port on 127.0.0.1, 0 for any free one.</param>
        /// <param name="accounts">Account name to password.</param>
        /// <param name="watchdog">Interval of the watchdog requests; zero for none.</param>
        public IptMaster(int port, IDictionary<string, string> accounts, TimeSpan watchdog)
        {
            this.accounts = accounts;
            this.watchdog = watchdog;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true }.Start();
            if (watchdog > TimeSpan.Zero)
            {
                watchdogTimer = new Timer(_ => CheckWatchdog(), null, watchdog, watchdog);
            }
        }

        /// <summary>ipt-master &lt;port&gt; &lt;account:password&gt;...</summary>
        public static int Run(string[] args)
        {
            if (args.Length < 2 || !int.TryParse(args[0], out var port))
            {
                Console.Error.WriteLine("usage: ipt-master <port> <account:password>...");
                return 1;
            }
            var accounts = args.Skip(1).Select(a => a.Split(':', 2)).ToDictionary(a => a[0], a => a.Length > 1 ? a[1] : "");
            using (var master = new IptMaster(port, accounts, TimeSpan.FromMinutes(1)))
            {
                Console.WriteLine($"IP-T master on 127.0.0.1:{master.Port}, accounts: {string.Join(", ", accounts.Keys)}");
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }

        public void Dispose()
        {
            watchdogTimer?.Dispose();
            listener.Stop();
            lock (sync)
            {
                foreach (var session in sessions.ToList())
                {
                    Drop(session);
                }
            }
        }

        private static void Log(string text)
        {
            Console.WriteLine("ipt-master: " + text);
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    var session = new Session(this, listener.AcceptSocket());
                    lock (sync)
                    {
                        sessions.Add(session);
                    }
                    new Thread(session.Receive) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
                // stopped
            }
        }

        private void CheckWatchdog()
        {
            lock (sync)
            {
                foreach (var session in sessions.Where(s => s.Account != null).ToList())
                {
                    if (!session.WatchdogAnswered)
                    {
                        Log($"{session.Account}: watchdog unanswered, logged out");
                        Drop(session);
                        continue;
                    }
                    session.WatchdogAnswered = false;
                    session.Send(new WatchdogRequest());
                }
            }
        }

        private Session LoggedIn(string account)
        {
            return sessions.FirstOrDefault(s => s.Account == account);
        }

        private void Drop(Session session)
        {
            if (!sessions.Remove(session))
            {
                return;
            }
            session.Close();
            Unpair(session)?.Send(new ConnectionCloseRequest());
            if (session.Caller != null)
            {
                session.Caller.Send(new ConnectionOpenResponse(ConnectionOpenResponseTag.TargetUnreachable)
                    { SequenceNumber = session.CallerSequence });
                session.Caller = null;
            }
            foreach (var relay in pushRelays.Where(r => r.Target == session).ToList())
            {
                relay.Sender.Send(new PushDataTransferResponse(relay.SenderSequence, PushDataTransferResponseTag.Broken,
                    relay.Channel, relay.Source, 0, PushDataTransferStatus.Final));
            }
            pushRelays.RemoveAll(r => r.Sender == session || r.Target == session);
        }

        private static Session Unpair(Session session)
        {
            var peer = session.Peer;
            session.Peer = null;
            if (peer != null)
            {
                peer.Peer = null;
            }
            return peer;
        }

        /// <summary>
        /// Handles one command of a session; false drops the session.
        /// </summary>
        private bool Handle(Session session, Header header, MemoryStream data)
        {
            var seq = header.SequenceNumber;
            if (session.Account == null)
            {
                return header.Tag == CommandTag.ScrambledLoginRequest
                    ? Login(session, new ScrambledLoginRequest(data))
                    : Login(session, new PublicLoginRequest(data));
            }

            switch (header.Tag)
            {
                case CommandTag.WtgResponse:
                    session.WatchdogAnswered = true;
                    return true;

                case CommandTag.WtgRequest:
                    session.Send(new WatchdogResponse(seq));
                    return true;

                case CommandTag.ProtocolVersionResponse:
                    session.ProtocolVersion = new ProtocolVersionResponse(data).Version;
                    return true;

                case CommandTag.DeviceSoftwareResponse:
                    session.Software = new DeviceSoftwareResponse(data).Text;
                    return true;

                case CommandTag.DeviceIdentifierResponse:
                    session.Identifier = new DeviceIdentifierResponse(data).Text;
                    return true;

                case CommandTag.UnknownCommandResponse:
                    Log($"{session.Account}: does not know {new UnknownCommandResponse(data).UnknownCommand}");
                    return true;

                case CommandTag.LogoutResponse:
                    Log($"{session.Account}: logged out");
                    return false;

                case CommandTag.ConnectionOpenRequest:
                    OpenConnection(session, new ConnectionOpenRequest(data) { SequenceNumber = seq });
                    return true;

                case CommandTag.ConnectionOpenResponse:
                    var caller = session.Caller;
                    if (seq != session.CalleeSequence)
                    {
                        Log($"{session.Account}: answer #{seq} matches no open request");
                        return true;
                    }
                    var response = new ConnectionOpenResponse(data).Response;
                    session.Caller = null;
                    if (caller == null || !sessions.Contains(caller))
                    {
                        session.Send(new ConnectionCloseRequest());
                        return true;
                    }
                    if (response == ConnectionOpenResponseTag.ConnectedSuccessfully)
                    {
                        caller.Peer = session;
                        session.Peer = caller;
                    }
                    Log($"{caller.Account} -> {session.Account}: {response}");
                    caller.Send(new ConnectionOpenResponse(response) { SequenceNumber = session.CallerSequence });
                    return true;

                case CommandTag.ConnectionCloseRequest:
                    var peer = Unpair(session);
                    session.Send(new ConnectionCloseResponse(seq));
                    peer?.Send(new ConnectionCloseRequest());
                    return true;

                case CommandTag.ConnectionCloseResponse:
                    return true;

                case CommandTag.PushTargetRegisterRequest:
                    var register = new PushTargetRegisterRequest(data);
                    var taken = sessions.Any(s => s.PushTarget == register.TargetName);
                    if (!taken)
                    {
                        session.PushTarget = register.TargetName;
                        session.PushChannel = ++lastNumber;
                        session.PushPacketSize = register.PacketSize;
                        session.PushWindowSize = register.WindowSize;
                    }
                    session.Send(new PushTargetRegisterResponse(seq,
                        taken ? PushTargetRegisterResponseTag.Rejected : PushTargetRegisterResponseTag.Success,
                        taken ? 0 : session.PushChannel));
                    return true;

                case CommandTag.PushChannelOpenRequest:
                    var open = new PushChannelOpenRequest(data);
                    var target = sessions.FirstOrDefault(s => s.PushTarget == open.TargetName);
                    if (target == null)
                    {
                        session.Send(new PushChannelOpenResponse(seq, PushDataTransferResponseTag.Unreachable, 0, 0, 0, 0));
                        return true;
                    }
                    var relay = new PushRelay { Sender = session, Target = target, Channel = ++lastNumber, Source = ++lastNumber };
                    pushRelays.Add(relay);
                    session.Send(new PushChannelOpenResponse(seq, PushDataTransferResponseTag.Success, relay.Channel,
                        relay.Source, target.PushPacketSize, target.PushWindowSize));
                    return true;

                case CommandTag.PushDataTransferRequest:
                    var transfer = new PushDataTransferRequest(data);
                    relay = pushRelays.FirstOrDefault(r => r.Sender == session && r.Channel == transfer.ChannelNumber);
                    if (relay == null)
                    {
                        session.Send(new PushDataTransferResponse(seq, PushDataTransferResponseTag.SequenceInvalid,
                            transfer.ChannelNumber, transfer.DataSourceId, transfer.BlockNumber, transfer.Status));
                        return true;
                    }
                    relay.SenderSequence = seq;
                    relay.Target.Send(new PushDataTransferRequest(relay.Target.PushChannel, relay.Source, transfer.Status,
                        transfer.BlockNumber, transfer.Data));
                    return true;

                case CommandTag.PushDataTransferResponse:
                    var answer = new PushDataTransferResponse(data);
                    relay = pushRelays.FirstOrDefault(r => r.Target == session && r.Source == answer.DataSourceId);
                    relay?.Sender.Send(new PushDataTransferResponse(relay.SenderSequence, answer.Response, relay.Channel,
                        relay.Source, answer.BlockNumber, answer.Status));
                    return true;

                case CommandTag.PushChannelCloseRequest:
                    var close = new PushChannelCloseRequest(data);
                    var closed = pushRelays.RemoveAll(r => r.Sender == session && r.Channel == close.ChannelNumber) > 0;
                    session.Send(new PushChannelCloseResponse(seq,
                        closed ? PushDataTransferResponseTag.Success : PushDataTransferResponseTag.SequenceInvalid,
                        close.ChannelNumber));
                    return true;

                case CommandTag.ConnectedDevicesRequest:
                    var filter = new ConnectedDevicesRequest(data).DeviceIdentFilter;
                    session.Send(new ConnectedDeviceResponse(seq, sessions
                        .Where(s => s.Account != null && (s.Account.Contains(filter) || (s.Identifier ?? "").Contains(filter)))
                        .Select(s => new ConnectedDeviceResponse.DeviceInfo
                            { Account = s.Account, Identifier = s.Identifier, Software = s.Software, ProtocolVersion = s.ProtocolVersion })));
                    return true;

                case CommandTag.LivePushResponse:
                    Log($"{session.Account}: live push {Convert.ToHexString(new LivePushResponse(data).Data)}");
                    return true;
            }

            if (((ushort)header.Tag & 0x8000) != 0)
            {
                session.Send(new UnknownCommandResponse(seq, header.Tag));
            }
            return true;
        }

        private bool Login(Session session, PublicLoginRequest request)
        {
            var scrambled = request is ScrambledLoginRequest;
            if (scrambled)
            {
                session.ScrambleKey = ((ScrambledLoginRequest)request).ScrambleKey;
            }

            LoginResponseTag result;
            if (!accounts.TryGetValue(request.Account, out var password))
            {
                result = LoginResponseTag.UnknownAccount;
            } else if (password != request.Password)
            {
                result = LoginResponseTag.WrongPassword;
            } else
            {
                result = LoggedIn(request.Account) != null ? LoginResponseTag.AlreadyLoggedOn : LoginResponseTag.Success;
            }

            var minutes = (ushort)Math.Ceiling(watchdog.TotalMinutes);
            session.Send(scrambled ? new ScrambledLoginResponse(result, minutes) : new PublicLoginResponse(result, minutes));
            Log($"{request.Account}: {(scrambled ? "scrambled" : "public")} login {result}");
            if (result != LoginResponseTag.Success)
            {
                return false;
            }

            session.Account = request.Account;
            session.Send(new DeviceQueryRequest(CommandTag.ProtocolVersionRequest));
            session.Send(new DeviceQueryRequest(CommandTag.DeviceSoftwareRequest));
            session.Send(new DeviceQueryRequest(CommandTag.DeviceIdentifierRequest));
            return true;
        }

        private void OpenConnection(Session session, ConnectionOpenRequest request)
        {
            var target = LoggedIn(request.TargetAddress);
            var result = ConnectionOpenResponseTag.TargetUnreachable;
            if (session.Peer != null || (target != null && (target == session || target.Peer != null || target.Caller != null)))
            {
                result = ConnectionOpenResponseTag.IPTClientIsAlreadyBusy;
            } else if (target != null)
            {
                target.Caller = session;
                target.CallerSequence = request.SequenceNumber;
                var forward = new ConnectionOpenRequest(request.TargetAddress);
                target.Send(forward);
                target.CalleeSequence = forward.SequenceNumber;
                return;
            }
            Log($"{session.Account} -> {request.TargetAddress}: {result}");
            session.Send(new ConnectionOpenResponse(result) { SequenceNumber = request.SequenceNumber });
        }

        private class PushRelay
        {
            public Session Sender;
            public Session Target;
            public uint Channel;
            public uint Source;
            public byte SenderSequence;
        }

        /// <summary>
        /// One client link: its socket, its decoder and encoder and what the master knows of it.
        /// </summary>
        private class Session
        {
            private readonly IptMaster master;
            private readonly Socket socket;
            private readonly IptInputDecoder decoder = new IptInputDecoder(false);
            private readonly IptOutputEncoder encoder = new IptOutputEncoder();

            public string Account;
            public string Identifier;
            public string Software;
            public byte ProtocolVersion;
            public bool WatchdogAnswered = true;
            public Session Peer;
            public Session Caller;
            public byte CallerSequence;
            public byte CalleeSequence;
            public string PushTarget;
            public uint PushChannel;
            public ushort PushPacketSize;
            public byte PushWindowSize;

            public Session(IptMaster master, Socket socket)
            {
                this.master = master;
                this.socket = socket;
            }

            /// <summary>
            /// Sets the scramble key of both directions (the scrambled login request carries it).
            /// </summary>
            public byte[] ScrambleKey
            {
                set
                {
                    decoder.ScrambleKey = value;
                    encoder.ScrambleKey = value;
                }
            }

            public void Send(IptMessage msg)
            {
                Send(() => encoder.EncodeMessage(msg));
            }

            public void Close()
            {
                socket.Close();
            }

            private void Send(Func<byte[]> encode)
            {
                lock (encoder)
                {
                    try
                    {
                        socket.Send(encode());
                    }
                    catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
                    {
                    }
                }
            }

            public void Receive()
            {
                var buffer = new byte[4096];
                try
                {
                    int count;
                    while ((count = socket.Receive(buffer)) > 0)
                    {
                        decoder.SetData(buffer, 0, count);
                        for (var result = decoder.Decode(); result.Type == IptInputDecoder.ResultType.Command
                             || result.Type == IptInputDecoder.ResultType.Data; result = decoder.Decode())
                        {
                            if (result.Type == IptInputDecoder.ResultType.Data)
                            {
                                var data = result.Data.ToArray();
                                var peer = Peer;
                                peer?.Send(() => peer.encoder.EncodeData(data, 0, data.Length));
                                continue;
                            }
                            lock (master.sync)
                            {
                                if (!master.Handle(this, Header.Read(result.Data), result.Data))
                                {
                                    master.Drop(this);
                                    return;
                                }
                            }
                        }
                    }
                } catch (Exception e)
                {
                    if (!(e is SocketException || e is ObjectDisposedException))
                    {
                        Log($"{Account}: {e.Message}");
                    }
                }
                lock (master.sync)
                {
                    if (Account != null)
                    {
                        Log($"{Account}: link closed");
                    }
                    master.Drop(this);
                }
            }
        }
    }
}
