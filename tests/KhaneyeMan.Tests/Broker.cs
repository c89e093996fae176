/*
 * A test broker on the loopback port that one static server backs, so every test shares it. Start
 * does nothing while it runs and builds a new server after Stop. It counts each connection that
 * brings the panel's user and password and refuses all others. It queues, as "topic payload" text,
 * what any client publishes. Publish injects messages under the user's topic in the panel's name.
 */
using System.Buffers;
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet;
using MQTTnet.Protocol;
using MQTTnet.Server;

namespace KhaneyeMan.Tests
{
    /// <summary>
    /// An MQTT broker on 127.0.0.1:1883 that lets in the panel's user u12345678 with the password
    /// "secret", records what clients publish and plays the panel's messages.
    /// </summary>
    public static class Broker
    {
        public const string Topic = "u12345678";
        public static readonly ConcurrentQueue<string> Published = new ConcurrentQueue<string>();
        static MqttServer server;

        /// <summary>
        /// This count only grows. Tests read it before an action and wait for it to rise, which
        /// shows that the app has connected again.
        /// </summary>
        public static int Connections;

        public static void Start()
        {
            if (server?.IsStarted == true)
                return;
            var options = new MqttServerOptionsBuilder().WithDefaultEndpoint()
                .WithDefaultEndpointBoundIPAddress(IPAddress.Loopback).WithDefaultEndpointPort(1883).Build();
            server = new MqttServerFactory().CreateMqttServer(options);
            server.ValidatingConnectionAsync += e =>
            {
                if (e.UserName == Topic && e.Password == "secret")
                    Interlocked.Increment(ref Connections);
                else
                    e.ReasonCode = MqttConnectReasonCode.BadUserNameOrPassword;
                return Task.CompletedTask;
            };
            server.InterceptingPublishAsync += e =>
            {
                // Injected messages carry the sender id "panel", so they stay out of Published.
                // What clients publish is kept as, for example, "u12345678/in کد=۳".
                if (e.ClientId != "panel")
                    Published.Enqueue(e.ApplicationMessage.Topic + " " + Encoding.UTF8.GetString(e.ApplicationMessage.Payload.ToArray()));
                return Task.CompletedTask;
            };
            server.StartAsync().Wait();
        }

        public static void Stop() => server.StopAsync(new MqttServerStopOptions()).Wait();

        /// <summary>
        /// The topic gets the user's name in front, so "out" becomes "u12345678/out". Wait holds
        /// the test until the server has taken the message.
        /// </summary>
        public static void Publish(string subtopic, byte[] payload) =>
            server.InjectApplicationMessage(new InjectedMqttApplicationMessage(
                new MqttApplicationMessageBuilder().WithTopic(Topic + "/" + subtopic).WithPayload(payload).Build())
            { SenderClientId = "panel" }, CancellationToken.None).Wait();
    }
}
