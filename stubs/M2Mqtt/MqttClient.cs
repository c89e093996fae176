// Stand-in for the M2Mqtt client package, which no registry here serves: the members the app
// calls, over a real MQTT connection made by the MQTTnet client to the broker's port 1883.
// Like M2Mqtt's, its calls block until the broker has answered, and they throw on failure
// (publishing without a connection too).
using System;
using System.Buffers;
using System.Threading;
using System.Threading.Tasks;
using M2Mqtt.Messages;
using MQTTnet;
using MQTTnet.Protocol;

namespace M2Mqtt
{
    public delegate void MqttMsgPublishEventHandler(object sender, MqttMsgPublishEventArgs e);

    public delegate void ConnectionClosedEventHandler(object sender, EventArgs e);

    public class MqttClient
    {
        readonly string brokerHostName;
        readonly IMqttClient client = new MqttClientFactory().CreateMqttClient();
        int messageId;

        public MqttClient(string brokerHostName)
        {
            this.brokerHostName = brokerHostName;
            client.ApplicationMessageReceivedAsync += e =>
            {
                MqttMsgPublishReceived?.Invoke(this, new MqttMsgPublishEventArgs(e.ApplicationMessage.Topic, e.ApplicationMessage.Payload.ToArray()));
                return Task.CompletedTask;
            };
            client.DisconnectedAsync += e =>
            {
                if (e.ClientWasConnected)
                    ConnectionClosed?.Invoke(this, EventArgs.Empty);
                return Task.CompletedTask;
            };
        }

        public event MqttMsgPublishEventHandler MqttMsgPublishReceived;

        public event ConnectionClosedEventHandler ConnectionClosed;

        public bool IsConnected => client.IsConnected;

        public byte Connect(string clientId, string username, string password, bool cleanSession, ushort keepAlivePeriod)
        {
            var options = new MqttClientOptionsBuilder()
                .WithTcpServer(brokerHostName, 1883)
                .WithClientId(clientId)
                .WithCredentials(username, password)
                .WithCleanSession(cleanSession)
                .WithKeepAlivePeriod(TimeSpan.FromSeconds(keepAlivePeriod))
                .Build();
            return (byte)Run(() => client.ConnectAsync(options, CancellationToken.None)).ResultCode;
        }

        public ushort Subscribe(string[] topics, byte[] qosLevels)
        {
            var options = new MqttClientSubscribeOptionsBuilder();
            for (int i = 0; i < topics.Length; i++)
                options.WithTopicFilter(topics[i], (MqttQualityOfServiceLevel)qosLevels[i]);
            Run(() => client.SubscribeAsync(options.Build(), CancellationToken.None));
            return NextMessageId();
        }

        public ushort Publish(string topic, byte[] message) => Publish(topic, message, 0, false);

        public ushort Publish(string topic, byte[] message, byte qosLevel, bool retain)
        {
            var publish = new MqttApplicationMessageBuilder()
                .WithTopic(topic)
                .WithPayload(message)
                .WithQualityOfServiceLevel((MqttQualityOfServiceLevel)qosLevel)
                .WithRetainFlag(retain)
                .Build();
            Run(() => client.PublishAsync(publish, CancellationToken.None));
            return NextMessageId();
        }

        public void Disconnect() => Run(() => client.DisconnectAsync(new MqttClientDisconnectOptions(), CancellationToken.None).ContinueWith(t => 0));

        /// <summary>
        /// Subscribe and Publish both return ids from this one counter, which starts at 1. In
        /// M2Mqtt the returned id is the packet identifier sent to the broker; here it has no link
        /// to the identifiers MQTTnet sends.
        /// </summary>
        ushort NextMessageId() => (ushort)Interlocked.Increment(ref messageId);

        /// <summary>Waits off the caller's synchronization context, so the UI thread may call it.</summary>
        static T Run<T>(Func<Task<T>> call) => Task.Run(call).GetAwaiter().GetResult();
    }
}

namespace M2Mqtt.Messages
{
    public class MqttMsgPublishEventArgs : EventArgs
    {
        public MqttMsgPublishEventArgs(string topic, byte[] message)
        {
            Topic = topic;
            Message = message;
        }

        public string Topic { get; }

        public byte[] Message { get; }
    }
}
