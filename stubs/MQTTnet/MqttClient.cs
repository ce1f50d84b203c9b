// Stand-in for MQTTnet 4.x's client (not served for net48): a small MQTT 3.1.1 client over TCP
// that connects with credentials, subscribes, publishes and receives at QoS 0, 1 and 2, keeps the
// connection alive with PINGREQ and disconnects, raising the events the program hooks.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet.Client;
using MQTTnet.Diagnostics;
using MQTTnet.Protocol;

namespace MQTTnet
{
    public class MqttFactory
    {
        readonly MqttNetEventLogger logger;
        public MqttFactory(MqttNetEventLogger logger) { this.logger = logger; }
        public MqttClient CreateMqttClient() => new MqttClient(logger);
    }
}

namespace MQTTnet.Client
{
    public class MqttClient : IDisposable
    {
        const byte CONNECT = 1, CONNACK = 2, PUBLISH = 3, PUBACK = 4, PUBREC = 5, PUBREL = 6, PUBCOMP = 7,
                   SUBSCRIBE = 8, SUBACK = 9, PINGREQ = 12, PINGRESP = 13, DISCONNECT = 14;
        static readonly TimeSpan KeepAlive = TimeSpan.FromSeconds(15);
        /// <summary>MQTT 3.1.1's CONNACK return codes 0 to 5.</summary>
        static readonly MqttClientConnectResultCode[] ConnAckCodes =
        {
            MqttClientConnectResultCode.Success, MqttClientConnectResultCode.UnsupportedProtocolVersion,
            MqttClientConnectResultCode.ClientIdentifierNotValid, MqttClientConnectResultCode.ServerUnavailable,
            MqttClientConnectResultCode.BadUserNameOrPassword, MqttClientConnectResultCode.NotAuthorized,
        };

        readonly MqttNetEventLogger logger;
        readonly SemaphoreSlim writeLock = new SemaphoreSlim(1, 1);
        readonly ConcurrentDictionary<int, TaskCompletionSource<byte[]>> pending = new ConcurrentDictionary<int, TaskCompletionSource<byte[]>>();
        readonly HashSet<int> receivedQoS2 = new HashSet<int>();
        TcpClient tcp;
        Stream stream;
        CancellationTokenSource session;
        MqttClientConnectResult connectResult;
        TimeSpan timeout;
        int lastPacketId;

        public MqttClient(MqttNetEventLogger logger) { this.logger = logger; }

        public event Func<MqttApplicationMessageReceivedEventArgs, Task> ApplicationMessageReceivedAsync;
        public event Func<MqttClientConnectedEventArgs, Task> ConnectedAsync;
        public event Func<MqttClientDisconnectedEventArgs, Task> DisconnectedAsync;
        public event Func<MqttClientConnectingEventArgs, Task> ConnectingAsync;

        public bool IsConnected { get; private set; }

        public async Task<MqttClientConnectResult> ConnectAsync(MqttClientOptions options, CancellationToken cancellationToken)
        {
            if (options?.ChannelOptions == null || string.IsNullOrEmpty(options.ChannelOptions.Server))
                throw new ArgumentException("no server in the options");
            if (IsConnected) throw new InvalidOperationException("already connected");
            await Raise(ConnectingAsync, new MqttClientConnectingEventArgs(options));
            timeout = options.Timeout;
            var port = options.ChannelOptions.Port == 0 ? 1883 : options.ChannelOptions.Port;
            tcp = new TcpClient();
            var connect = tcp.ConnectAsync(options.ChannelOptions.Server, port);
            if (await Task.WhenAny(connect, Task.Delay(timeout, cancellationToken)) != connect)
            {
                tcp.Close();
                throw new TimeoutException($"no TCP connection to {options.ChannelOptions.Server}:{port}");
            }
            await connect;
            stream = tcp.GetStream();

            var body = new MemoryStream();
            WriteString(body, "MQTT");
            body.WriteByte(4);
            string user = options.Credentials?.GetUserName(options);
            byte[] password = options.Credentials?.GetPassword(options);
            byte flags = 0x02;
            if (!string.IsNullOrEmpty(user)) { flags |= 0x80; if (password != null) flags |= 0x40; }
            body.WriteByte(flags);
            body.WriteByte((byte)(KeepAlive.TotalSeconds / 256)); body.WriteByte((byte)(KeepAlive.TotalSeconds % 256));
            WriteString(body, options.ClientId ?? "");
            if ((flags & 0x80) != 0) WriteString(body, user);
            if ((flags & 0x40) != 0) WriteBytes(body, password);
            await Send(CONNECT, 0, body.ToArray());

            var cts = new CancellationTokenSource(timeout);
            byte[] header = new byte[1];
            byte[] ack;
            try
            {
                if (await ReadExactly(header, cts.Token) == false) throw new IOException("connection closed before CONNACK");
                ack = await ReadBody(cts.Token);
            }
            catch (OperationCanceledException) { Close(); throw new TimeoutException("no CONNACK"); }
            catch { Close(); throw; }
            if (header[0] >> 4 != CONNACK || ack.Length < 2) { Close(); throw new IOException("broker did not answer with CONNACK"); }

            var result = new MqttClientConnectResult { ResultCode = ack[1] < ConnAckCodes.Length ? ConnAckCodes[ack[1]] : MqttClientConnectResultCode.ServerUnavailable };
            if (result.ResultCode != MqttClientConnectResultCode.Success)
            {
                Log("connect refused: " + result.ResultCode);
                Close();
                return result;
            }
            connectResult = result;
            IsConnected = true;
            session = new CancellationTokenSource();
            var token = session.Token;
            _ = Task.Run(() => ReceiveLoop(token));
            _ = Task.Run(() => KeepAliveLoop(token));
            Log($"connected to {options.ChannelOptions.Server}:{port}");
            await Raise(ConnectedAsync, new MqttClientConnectedEventArgs(result));
            return result;
        }

        public async Task<MqttClientSubscribeResult> SubscribeAsync(string topic, MqttQualityOfServiceLevel qualityOfServiceLevel, CancellationToken cancellationToken)
        {
            int id = NextPacketId();
            var body = new MemoryStream();
            body.WriteByte((byte)(id >> 8)); body.WriteByte((byte)id);
            WriteString(body, topic);
            body.WriteByte((byte)qualityOfServiceLevel);
            byte[] ack = await Request(SUBACK, id, SUBSCRIBE, 0x02, body.ToArray(), cancellationToken);
            var code = ack.Length > 2 ? (MqttClientSubscribeResultCode)ack[2] : MqttClientSubscribeResultCode.UnspecifiedError;
            return new MqttClientSubscribeResult(new[] { new MqttClientSubscribeResultItem(topic, code) });
        }

        public async Task<MqttClientPublishResult> PublishAsync(MqttApplicationMessage applicationMessage, CancellationToken cancellationToken)
        {
            var qos = applicationMessage.QualityOfServiceLevel;
            int id = qos == MqttQualityOfServiceLevel.AtMostOnce ? 0 : NextPacketId();
            var body = new MemoryStream();
            WriteString(body, applicationMessage.Topic);
            if (id != 0) { body.WriteByte((byte)(id >> 8)); body.WriteByte((byte)id); }
            var payload = applicationMessage.Payload ?? new byte[0];
            body.Write(payload, 0, payload.Length);
            byte flags = (byte)((int)qos << 1);
            if (qos == MqttQualityOfServiceLevel.AtMostOnce)
                await Send(PUBLISH, flags, body.ToArray());
            else if (qos == MqttQualityOfServiceLevel.AtLeastOnce)
                await Request(PUBACK, id, PUBLISH, flags, body.ToArray(), cancellationToken);
            else
            {
                await Request(PUBREC, id, PUBLISH, flags, body.ToArray(), cancellationToken);
                await Request(PUBCOMP, id, PUBREL, 0x02, new[] { (byte)(id >> 8), (byte)id }, cancellationToken);
            }
            return new MqttClientPublishResult { ReasonCode = MqttClientPublishReasonCode.Success };
        }

        public async Task DisconnectAsync(MqttClientDisconnectOptions options, CancellationToken cancellationToken)
        {
            if (!IsConnected) return;
            try { await Send(DISCONNECT, 0, new byte[0]); } catch (Exception ex) { Log("disconnect: " + ex.Message); }
            await Lost(options?.Reason ?? MqttClientDisconnectReason.NormalDisconnection, null, null);
        }

        public void Dispose() => Close();

        // --- connection internals

        async Task<byte[]> Request(byte ackType, int id, byte type, byte flags, byte[] body, CancellationToken cancellationToken)
        {
            if (!IsConnected) throw new InvalidOperationException("not connected");
            var tcs = new TaskCompletionSource<byte[]>(TaskCreationOptions.RunContinuationsAsynchronously);
            pending[ackType << 16 | id] = tcs;
            try
            {
                await Send(type, flags, body);
                var done = await Task.WhenAny(tcs.Task, Task.Delay(timeout, cancellationToken));
                if (done != tcs.Task) throw new TimeoutException($"no answer to packet {type} ({id})");
                return await tcs.Task;
            }
            finally { pending.TryRemove(ackType << 16 | id, out _); }
        }

        async Task ReceiveLoop(CancellationToken token)
        {
            var header = new byte[1];
            try
            {
                while (await ReadExactly(header, token))
                {
                    byte[] body = await ReadBody(token);
                    int type = header[0] >> 4;
                    int id = body.Length >= 2 ? body[0] << 8 | body[1] : 0;
                    switch (type)
                    {
                        case PUBLISH: await Received(header[0], body); break;
                        case PUBREL:
                            lock (receivedQoS2) receivedQoS2.Remove(id);
                            await Send(PUBCOMP, 0, new[] { body[0], body[1] });
                            break;
                        case PUBACK: case PUBREC: case PUBCOMP: case SUBACK:
                            if (pending.TryGetValue(type << 16 | id, out var tcs)) tcs.TrySetResult(body);
                            break;
                        case PINGRESP: break;
                        default: Log("unexpected packet type " + type); break;
                    }
                }
                if (!token.IsCancellationRequested) await Lost(MqttClientDisconnectReason.UnspecifiedError, "connection closed by the broker", null);
            }
            catch (Exception ex)
            {
                if (!token.IsCancellationRequested) await Lost(MqttClientDisconnectReason.UnspecifiedError, ex.Message, ex);
            }
        }

        async Task Received(byte first, byte[] body)
        {
            int qos = (first >> 1) & 3;
            int topicLength = body[0] << 8 | body[1];
            string topic = Encoding.UTF8.GetString(body, 2, topicLength);
            int pos = 2 + topicLength;
            int id = 0;
            if (qos > 0) { id = body[pos] << 8 | body[pos + 1]; pos += 2; }
            var payload = new byte[body.Length - pos];
            Array.Copy(body, pos, payload, 0, payload.Length);
            bool deliver = true;
            if (qos == 1) await Send(PUBACK, 0, new[] { (byte)(id >> 8), (byte)id });
            else if (qos == 2)
            {
                lock (receivedQoS2) deliver = receivedQoS2.Add(id);
                await Send(PUBREC, 0, new[] { (byte)(id >> 8), (byte)id });
            }
            if (deliver)
            {
                var message = new MqttApplicationMessage { Topic = topic, Payload = payload, QualityOfServiceLevel = (MqttQualityOfServiceLevel)qos };
                await Raise(ApplicationMessageReceivedAsync, new MqttApplicationMessageReceivedEventArgs(message));
            }
        }

        async Task KeepAliveLoop(CancellationToken token)
        {
            try
            {
                while (!token.IsCancellationRequested)
                {
                    await Task.Delay(KeepAlive, token);
                    await Send(PINGREQ, 0, new byte[0]);
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception ex) { Log("keep-alive: " + ex.Message); }
        }

        async Task Lost(MqttClientDisconnectReason reason, string reasonString, Exception exception)
        {
            bool was;
            lock (writeLock) { was = IsConnected; IsConnected = false; }
            Close();
            if (!was) return;
            Log("disconnected: " + (reasonString ?? reason.ToString()));
            await Raise(DisconnectedAsync, new MqttClientDisconnectedEventArgs(connectResult, reason, reasonString, exception));
        }

        void Close()
        {
            IsConnected = false;
            session?.Cancel();
            foreach (var p in pending.Values) p.TrySetException(new IOException("connection closed"));
            try { stream?.Dispose(); } catch { }
            try { tcp?.Close(); } catch { }
        }

        int NextPacketId()
        {
            int id = Interlocked.Increment(ref lastPacketId) % 65535;
            return id == 0 ? NextPacketId() : id;
        }

        async Task Send(byte type, byte flags, byte[] body)
        {
            var packet = new MemoryStream();
            packet.WriteByte((byte)(type << 4 | flags));
            int length = body.Length;
            do
            {
                byte b = (byte)(length % 128);
                length /= 128;
                if (length > 0) b |= 0x80;
                packet.WriteByte(b);
            } while (length > 0);
            packet.Write(body, 0, body.Length);
            await writeLock.WaitAsync();
            try
            {
                var s = stream ?? throw new IOException("not connected");
                await s.WriteAsync(packet.GetBuffer(), 0, (int)packet.Length);
                await s.FlushAsync();
            }
            finally { writeLock.Release(); }
        }

        async Task<byte[]> ReadBody(CancellationToken token)
        {
            int length = 0, shift = 0;
            var one = new byte[1];
            do
            {
                if (!await ReadExactly(one, token)) throw new IOException("connection closed inside a packet");
                length |= (one[0] & 0x7F) << shift;
                shift += 7;
            } while ((one[0] & 0x80) != 0);
            var body = new byte[length];
            if (length > 0 && !await ReadExactly(body, token)) throw new IOException("connection closed inside a packet");
            return body;
        }

        /// <summary>Fills buffer; false when the stream ended before the first byte.</summary>
        async Task<bool> ReadExactly(byte[] buffer, CancellationToken token)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int n = await stream.ReadAsync(buffer, read, buffer.Length - read, token);
                if (n == 0)
                {
                    if (read == 0) return false;
                    throw new IOException("connection closed inside a packet");
                }
                read += n;
            }
            return true;
        }

        static void WriteString(Stream s, string text) => WriteBytes(s, Encoding.UTF8.GetBytes(text));

        static void WriteBytes(Stream s, byte[] data)
        {
            s.WriteByte((byte)(data.Length >> 8)); s.WriteByte((byte)data.Length);
            s.Write(data, 0, data.Length);
        }

        async Task Raise<T>(Func<T, Task> handlers, T args)
        {
            if (handlers == null) return;
            foreach (Func<T, Task> h in handlers.GetInvocationList())
            {
                try { await h(args); }
                catch (Exception ex) { Log("event handler: " + ex.Message); }
            }
        }

        void Log(string message) => logger?.Publish("MqttClient: " + message);
    }
}
