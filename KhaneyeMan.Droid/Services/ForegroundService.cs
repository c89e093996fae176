/*
 * Keeps an MQTT session alive from a foreground service and turns its messages into the app's
 * events. The start and stop methods go through Android intents, so the instance that runs is made
 * by the system, not the one DependencyService hands out. The static running flag is what lets
 * that other instance answer IsForeGroundServiceRunning. The first start command launches a loop
 * that calls CheckConnection about once a second until OnDestroy cancels it, and the client is
 * shared with MainPage through MainPage.MqClient.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using KhaneyeMan.Events;
using KhaneyeMan.Services;
using M2Mqtt;
using M2Mqtt.Messages;
using Device = Xamarin.Forms.Device;

[assembly: Xamarin.Forms.Dependency(typeof(KhaneyeMan.Droid.Services.ForegroundService))]
namespace KhaneyeMan.Droid.Services
{
    /// <summary>
    /// Runs in the foreground and, while the connection type is "Mqtt", keeps MainPage.MqClient
    /// connected to the broker: states on TopicId/out go to MainPage as the panel's SMS do, and a
    /// picture on TopicId/screenshot goes to Page3 with a notification that opens the intercom tab.
    /// </summary>
    [Service]
    public class ForegroundService : Service, IForegroundService
    {
        const int ServiceNotificationId = 1000;
        const int PictureNotificationId = 1001;
        /// <summary>
        /// Index of the intercom tab, also used as the request code of the picture notification's
        /// pending intent.
        /// </summary>
        const int IntercomTab = 1;
        const int RetryPauseMs = 3000;
        const string ChannelId = "KhaneyeMan";

        static bool running;
        /// <summary>
        /// Null until the first start command; once it is set, later start commands skip launching
        /// a second loop.
        /// </summary>
        CancellationTokenSource stop;
        MqttClient client;
        /// <summary>
        /// When the current client connected; the silence check counts from here if no newer
        /// message has been heard.
        /// </summary>
        DateTime connectedTime;

        public override IBinder OnBind(Intent intent) => null;

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            NotificationManager.FromContext(this).CreateNotificationChannel(
                new NotificationChannel(ChannelId, "KhaneyeMan", NotificationImportance.Default));
            // Android requires a service started with StartForegroundService to call
            // StartForeground promptly, so this runs on every start command.
            StartForeground(ServiceNotificationId, NewNotification("خانه هوشمند").Build());
            if (stop == null)
            {
                running = true;
                stop = new CancellationTokenSource();
                var token = stop.Token;
                new Thread(() => KeepConnected(token)) { IsBackground = true }.Start();
            }
            // Sticky asks Android to recreate the service after killing it; the new instance has a
            // null stop and starts its own loop.
            return StartCommandResult.Sticky;
        }

        public override void OnDestroy()
        {
            running = false;
            stop?.Cancel();
            base.OnDestroy();
        }

        public void StartMyForegroundService()
        {
            var context = Android.App.Application.Context;
            context.StartForegroundService(new Intent(context, typeof(ForegroundService)));
        }

        public void StopMyForegroundService()
        {
            var context = Android.App.Application.Context;
            context.StopService(new Intent(context, typeof(ForegroundService)));
        }

        public bool IsForeGroundServiceRunning() => running;

        void KeepConnected(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    CheckConnection();
                    // WaitOne returns early on cancellation, so a stop takes effect without
                    // waiting out the second.
                    token.WaitHandle.WaitOne(1000);
                }
                catch (Exception)
                {
                    // Any failure, such as an unreachable broker or a missing property, waits 3 s
                    // before the next attempt instead of 1 s.
                    token.WaitHandle.WaitOne(RetryPauseMs);
                }
            }
            Disconnect();
        }

        void CheckConnection()
        {
            // The connection-type toolbar item drops MainPage's client.
            if (client != null && client != MainPage.MqClient)
                Disconnect();
            // Reading a key that is not in Properties throws; the loop catches that and tries
            // again later.
            if (Xamarin.Forms.Application.Current.Properties["strConnectionType"].ToString() != "Mqtt")
                return;

            // Example: with KeepaliveMe 60 and receiveTimeoutMultiplier 2, a connected client is
            // replaced once 120 s pass since the later of the last message and the connect.
            var lastHeard = MainPage.LastMqttMessageTime > connectedTime ? MainPage.LastMqttMessageTime : connectedTime;
            if (client != null && client.IsConnected
                && (DateTime.Now - lastHeard).TotalSeconds < MainPage.KeepaliveMe * MainPage.receiveTimeoutMultiplier)
                return;

            Disconnect();
            var next = new MqttClient(MainPage.ServerNameMq);
            next.MqttMsgPublishReceived += OnMessage;
            next.ConnectionClosed += (sender, e) => Device.BeginInvokeOnMainThread(GlobalEvents.OnMqttStatChanged_Event);
            next.Connect(MainPage.StableClientId, MainPage.UsernameMq, MainPage.PasswordMq, true, MainPage.KeepaliveMe);
            // One QoS level for each topic, matched to the entries of TopicList by position.
            next.Subscribe(MainPage.TopicList, new[] { MainPage.QosMe, MainPage.QosMe });
            // The fields are set only after Connect and Subscribe succeed; if either throws,
            // client stays null and the loop retries.
            client = next;
            connectedTime = DateTime.Now;
            MainPage.MqClient = client;
            Device.BeginInvokeOnMainThread(GlobalEvents.OnMqttStatChanged_Event);
        }

        void Disconnect()
        {
            if (client == null)
                return;
            var old = client;
            // Cleared before Disconnect so that a throwing or already dead connection still leaves
            // no client behind.
            client = null;
            try
            {
                old.Disconnect();
            }
            catch (Exception)
            {
            }
            Device.BeginInvokeOnMainThread(GlobalEvents.OnMqttStatChanged_Event);
        }

        void OnMessage(object sender, MqttMsgPublishEventArgs e)
        {
            if (e.Topic == MainPage.TopicId + "/out")
            {
                var message = Encoding.UTF8.GetString(e.Message);
                Device.BeginInvokeOnMainThread(() => GlobalEvents.OnSMSReceived_Event(this,
                    new SMSEventArgs { PhoneNumber = MainPage.strCallNumber, Message = message }));
            }
            else if (e.Topic == MainPage.TopicId + "/screenshot")
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    MainPage.stream = new MemoryStream(e.Message);
                    GlobalEvents.OnImageReceived_Event();
                    // UpdateCurrent replaces the extras of an earlier pending intent with the same
                    // request code; Android 12 and later require Immutable or Mutable to be set.
                    var open = new Intent(this, typeof(MainActivity)).PutExtra(MainActivity.TabExtra, IntercomTab);
                    var notification = NewNotification("آیفون تصویری")
                        .SetContentIntent(PendingIntent.GetActivity(this, IntercomTab, open, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable))
                        .SetAutoCancel(true)
                        .Build();
                    // A fixed id, so each new picture replaces the previous picture notification.
                    NotificationManager.FromContext(this).Notify(PictureNotificationId, notification);
                });
            }
        }

        Notification.Builder NewNotification(string text) =>
            new Notification.Builder(this, ChannelId)
                .SetContentTitle("KhaneyeMan")
                .SetContentText(text)
                .SetSmallIcon(Android.Resource.Drawable.StatNotifyChat);
    }
}
