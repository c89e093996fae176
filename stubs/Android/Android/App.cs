// Stand-in for Mono.Android's Android.App types that the app uses, and for the phone itself:
// ActivityThread is the phone's main (UI) thread, which runs activities, services, broadcasts,
// Forms' timers and main-thread calls, and reads the user's input from standard input.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Service.Notification;

namespace Android.App
{
    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public class Activity : Context
    {
        public Intent Intent { get; set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }

        protected virtual void OnNewIntent(Intent intent) { }

        /// <summary>
        /// OnCreate always gets a null bundle here, as on a first start; Android passes the saved
        /// state when it recreates an activity.
        /// </summary>
        internal void Create() => OnCreate(null);

        internal void NewIntent(Intent intent) => OnNewIntent(intent);
    }

    public enum StartCommandResult
    {
        Sticky = 1
    }

    [Flags]
    public enum StartCommandFlags
    {
        Redelivery = 1
    }

    public abstract class Service : Context
    {
        public abstract IBinder OnBind(Intent intent);

        public virtual void OnCreate() { }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

        public virtual void OnDestroy() { }

        /// <summary>
        /// This stub only posts the notification. Android also promotes the service to the
        /// foreground and fails a service started with StartForegroundService that never calls
        /// this; nothing here requires it.
        /// </summary>
        public void StartForeground(int id, Notification notification) => NotificationManager.FromContext(this).Notify(id, notification);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class BroadcastReceiverAttribute : Attribute
    {
        public string Permission { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }

        public string[] Actions { get; }
        public int Priority { get; set; }
    }

    public class Notification
    {
        internal string Title, Text;

        public PendingIntent ContentIntent { get; private set; }

        public override string ToString() => Title + ": " + Text;

        public class Builder
        {
            readonly Notification notification = new Notification();

            /// <summary>
            /// The channel id is ignored here, so a notification posts even to a channel that was
            /// never created, which Android would not show.
            /// </summary>
            public Builder(Context context, string channelId) { }

            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetContentIntent(PendingIntent intent) { notification.ContentIntent = intent; return this; }
            /// <summary>
            /// The icon and auto-cancel are ignored: a tapped notification stays in
            /// GetActiveNotifications, while Android removes an auto-cancel notification when it is
            /// tapped.
            /// </summary>
            public Builder SetAutoCancel(bool autoCancel) => this;
            public Notification Build() => notification;
        }
    }

    public enum NotificationImportance
    {
        Default = 3
    }

    public class NotificationChannel
    {
        public NotificationChannel(string id, string name, NotificationImportance importance) { }
    }

    /// <summary>The status bar: a notification is "shown" by printing it.</summary>
    public class NotificationManager
    {
        static readonly NotificationManager statusBar = new NotificationManager();
        readonly ConcurrentDictionary<int, Notification> active = new ConcurrentDictionary<int, Notification>();

        public static NotificationManager FromContext(Context context) => statusBar;

        public void CreateNotificationChannel(NotificationChannel channel) { }

        public void Notify(int id, Notification notification)
        {
            active[id] = notification;
            Console.WriteLine("Notification: " + notification);
        }

        public StatusBarNotification[] GetActiveNotifications() =>
            active.Select(n => new StatusBarNotification(n.Key, n.Value)).ToArray();
    }

    [Flags]
    public enum PendingIntentFlags
    {
        Immutable = 67108864,
        UpdateCurrent = 134217728
    }

    public class PendingIntent
    {
        readonly Context context;
        readonly Intent intent;

        PendingIntent(Context context, Intent intent)
        {
            this.context = context;
            this.intent = intent;
        }

        /// <summary>
        /// The request code and flags are ignored, so each call gives a new PendingIntent. Android
        /// returns the matching existing one and, with UpdateCurrent, replaces its extras.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, intent);

        /// <summary>What a tap on the notification does.</summary>
        public void Send() => context.StartActivity(intent);
    }

    /// <summary>
    /// The phone's main thread. Launch starts the app's MainLauncher activity on it; each line of
    /// standard input is the user's answer to the next alert, "sms NUMBER TEXT", an SMS that
    /// arrives from NUMBER, or a touch on the screen (Screen).
    /// </summary>
    public static class ActivityThread
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static readonly BlockingCollection<string> answers = new BlockingCollection<string>();
        static readonly Dictionary<Type, Activity> activities = new Dictionary<Type, Activity>();
        static readonly Dictionary<Type, Service> services = new Dictionary<Type, Service>();
        static readonly Thread main = new Thread(Loop) { IsBackground = true, Name = "main" };
        static Assembly app;
        static CancellationTokenSource process = new CancellationTokenSource();
        static int startId;

        static ActivityThread()
        {
            main.Start();
        }

        public static bool IsMainThread => Thread.CurrentThread == main;

        /// <summary>Canceled when the app's process ends, with the timers that it started.</summary>
        internal static CancellationToken Process => process.Token;

        public static void Post(Action action) => queue.Add(action);

        public static void RunOnMainSync(Action action)
        {
            if (IsMainThread)
            {
                action();
                return;
            }
            var done = new TaskCompletionSource<bool>();
            Post(() =>
            {
                try { action(); done.SetResult(true); }
                catch (Exception e) { done.SetException(e); }
            });
            done.Task.GetAwaiter().GetResult();
        }

        /// <summary>Starts the activity of the app that is marked MainLauncher, as the launcher does.</summary>
        public static void Launch(Assembly application)
        {
            // The user's input reaches the app from its first start on, after what the start posts.
            var first = app == null;
            app = application;
            // The app's data folder, which Android makes when it installs the app.
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
            var launcher = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Application.Context.StartActivity(new Intent(Application.Context, launcher));
            if (first)
                new Thread(ReadInput) { IsBackground = true }.Start();
        }

        /// <summary>The app's process ends: its services are destroyed and its activities are gone.</summary>
        public static void Exit() => RunOnMainSync(() =>
        {
            foreach (var type in services.Keys.ToList())
                StopService(type);
            activities.Clear();
            process.Cancel();
            process = new CancellationTokenSource();
        });

        /// <summary>The user's next answer to an alert; null when standard input has ended.</summary>
        internal static string ReadAnswer() => answers.TryTake(out var answer, Timeout.Infinite) ? answer : null;

        internal static void StartActivity(Intent intent)
        {
            if (activities.TryGetValue(intent.Component, out var running))
            {
                running.NewIntent(intent);
                return;
            }
            var activity = (Activity)Activator.CreateInstance(intent.Component);
            activity.Intent = intent;
            activities[intent.Component] = activity;
            activity.Create();
        }

        internal static void StartService(Intent intent)
        {
            if (!services.TryGetValue(intent.Component, out var service))
            {
                service = (Service)Activator.CreateInstance(intent.Component);
                services[intent.Component] = service;
                service.OnCreate();
            }
            // The returned StartCommandResult is ignored, so this stub never restarts a service;
            // Android restarts a Sticky service after killing its process.
            service.OnStartCommand(intent, 0, ++startId);
        }

        internal static void StopService(Type type)
        {
            if (services.Remove(type, out var service))
                service.OnDestroy();
        }

        internal static void Deliver(Intent intent)
        {
            var receivers = app.GetTypes().Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t)
                && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)));
            foreach (var type in receivers)
                ((BroadcastReceiver)Activator.CreateInstance(type)).OnReceive(Application.Context, intent);
        }

        static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext());
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try { action(); }
                catch (Exception e) { Console.WriteLine("E/AndroidRuntime: " + e); }
            }
        }

        static void ReadInput()
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                var sms = line.Split(' ', 3);
                if (sms.Length == 3 && sms[0] == "sms")
                    Telephony.SmsMessage.Receive(sms[1], sms[2]);
                else if (!Xamarin.Forms.Platform.Android.Screen.Input(line))
                    answers.Add(line.Trim());
            }
            answers.CompleteAdding();
        }

        class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => ActivityThread.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => RunOnMainSync(() => d(state));
        }
    }
}

namespace Android.Service.Notification
{
    public class StatusBarNotification
    {
        public StatusBarNotification(int id, App.Notification notification)
        {
            Id = id;
            Notification = notification;
        }

        public int Id { get; }
        public App.Notification Notification { get; }
    }
}
