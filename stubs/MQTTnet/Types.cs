// Stand-in for MQTTnet 4.x (not served for net48): the options, results, event arguments and
// enums the program calls, with MQTTnet's names and namespaces.
using System;
using System.Collections.Generic;
using MQTTnet.Formatter;
using MQTTnet.Protocol;

namespace MQTTnet.Protocol
{
    public enum MqttQualityOfServiceLevel
    {
        AtMostOnce = 0,
        AtLeastOnce = 1,
        ExactlyOnce = 2,
    }
}

namespace MQTTnet.Formatter
{
    /// <summary>The client speaks MQTT 3.1.1 only.</summary>
    public enum MqttProtocolVersion
    {
        V311 = 4,
    }
}

namespace MQTTnet.Diagnostics
{
    public class MqttNetLogMessage
    {
        public string Message { get; internal set; }
        public override string ToString() => Message;
    }

    public class MqttNetLogMessagePublishedEventArgs : EventArgs
    {
        public MqttNetLogMessagePublishedEventArgs(MqttNetLogMessage logMessage) { LogMessage = logMessage; }
        public MqttNetLogMessage LogMessage { get; }
    }

    /// <summary>Hands the client's log lines to whoever listens.</summary>
    public class MqttNetEventLogger
    {
        public MqttNetEventLogger(string logId) { }
        public event EventHandler<MqttNetLogMessagePublishedEventArgs> LogMessagePublished;
        internal void Publish(string message) =>
            LogMessagePublished?.Invoke(this, new MqttNetLogMessagePublishedEventArgs(new MqttNetLogMessage { Message = message }));
    }
}

namespace MQTTnet
{
    public class MqttApplicationMessage
    {
        public string Topic { get; set; }
        public byte[] Payload { get; set; }
        public MqttQualityOfServiceLevel QualityOfServiceLevel { get; set; }
    }

    public class MqttApplicationMessageBuilder
    {
        readonly MqttApplicationMessage message = new MqttApplicationMessage();
        public MqttApplicationMessageBuilder WithTopic(string topic) { message.Topic = topic; return this; }
        public MqttApplicationMessageBuilder WithPayload(byte[] payload) { message.Payload = payload; return this; }
        public MqttApplicationMessageBuilder WithQualityOfServiceLevel(MqttQualityOfServiceLevel level) { message.QualityOfServiceLevel = level; return this; }
        public MqttApplicationMessage Build()
        {
            if (string.IsNullOrEmpty(message.Topic)) throw new InvalidOperationException("topic is not set");
            return message;
        }
    }
}

namespace MQTTnet.Client
{
    public interface IMqttClientCredentialsProvider
    {
        string GetUserName(MqttClientOptions clientOptions);
        byte[] GetPassword(MqttClientOptions clientOptions);
    }

    public class MqttClientTcpOptions
    {
        public string Server { get; set; }
        /// <summary>0 means MQTT's port 1883.</summary>
        public int Port { get; set; }
    }

    public class MqttClientOptions
    {
        public string ClientId { get; set; } = Guid.NewGuid().ToString("N");
        public MqttProtocolVersion ProtocolVersion { get; set; } = MqttProtocolVersion.V311;
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(100);
        public MqttClientTcpOptions ChannelOptions { get; set; }
        public IMqttClientCredentialsProvider Credentials { get; set; }
        public override string ToString() => $"{ChannelOptions?.Server}:{ChannelOptions?.Port} client {ClientId}";
    }

    /// <summary>MQTT 3.1.1's CONNACK return codes under MQTTnet's names.</summary>
    public enum MqttClientConnectResultCode
    {
        Success = 0,
        UnsupportedProtocolVersion = 132,
        ClientIdentifierNotValid = 133,
        BadUserNameOrPassword = 134,
        NotAuthorized = 135,
        ServerUnavailable = 136,
    }

    public class MqttClientConnectResult
    {
        public MqttClientConnectResultCode ResultCode { get; set; }
        public override string ToString() => "ResultCode: " + ResultCode;
    }

    public class MqttClientConnectingEventArgs : EventArgs
    {
        public MqttClientConnectingEventArgs(MqttClientOptions clientOptions) { ClientOptions = clientOptions; }
        public MqttClientOptions ClientOptions { get; }
    }

    public class MqttClientConnectedEventArgs : EventArgs
    {
        public MqttClientConnectedEventArgs(MqttClientConnectResult connectResult) { ConnectResult = connectResult; }
        public MqttClientConnectResult ConnectResult { get; }
    }

    public enum MqttClientDisconnectReason
    {
        NormalDisconnection = 0,
        UnspecifiedError = 128,
    }

    public class MqttClientDisconnectOptions
    {
        public MqttClientDisconnectReason Reason { get; set; }
        /// <summary>MQTT 5 only: a 3.1.1 DISCONNECT carries no reason, so it is not sent.</summary>
        public string ReasonString { get; set; }
    }

    public class MqttClientDisconnectedEventArgs : EventArgs
    {
        public MqttClientDisconnectedEventArgs(MqttClientConnectResult connectResult, MqttClientDisconnectReason reason, string reasonString, Exception exception)
        {
            ConnectResult = connectResult; Reason = reason; ReasonString = reasonString; Exception = exception;
        }
        public MqttClientConnectResult ConnectResult { get; }
        public MqttClientDisconnectReason Reason { get; }
        public string ReasonString { get; }
        public Exception Exception { get; }
    }

    public enum MqttClientSubscribeResultCode
    {
        GrantedQoS0 = 0,
        GrantedQoS1 = 1,
        GrantedQoS2 = 2,
        UnspecifiedError = 128,
    }

    public class MqttClientSubscribeResultItem
    {
        public MqttClientSubscribeResultItem(string topic, MqttClientSubscribeResultCode resultCode) { Topic = topic; ResultCode = resultCode; }
        public string Topic { get; }
        public MqttClientSubscribeResultCode ResultCode { get; }
    }

    public class MqttClientSubscribeResult
    {
        public MqttClientSubscribeResult(IReadOnlyCollection<MqttClientSubscribeResultItem> items) { Items = items; }
        public IReadOnlyCollection<MqttClientSubscribeResultItem> Items { get; }
        /// <summary>MQTT 5 only: a 3.1.1 SUBACK has none, so it stays null.</summary>
        public string ReasonString { get; }
    }

    public enum MqttClientPublishReasonCode
    {
        Success = 0,
    }

    public class MqttClientPublishResult
    {
        public bool IsSuccess => ReasonCode == MqttClientPublishReasonCode.Success;
        public MqttClientPublishReasonCode ReasonCode { get; set; }
        public string ReasonString { get; set; }
    }

    public class MqttApplicationMessageReceivedEventArgs : EventArgs
    {
        public MqttApplicationMessageReceivedEventArgs(MqttApplicationMessage applicationMessage) { ApplicationMessage = applicationMessage; }
        public MqttApplicationMessage ApplicationMessage { get; }
    }
}
