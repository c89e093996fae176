// Stand-in for Mono.Android's Android.Content types that the app uses. A Context starts
// activities and services and sends broadcasts through the phone's main thread (ActivityThread).
using System;
using Android.App;
using Android.OS;

namespace Android.Content
{
    public class Context
    {
        public void StartActivity(Intent intent) => ActivityThread.Post(() => ActivityThread.StartActivity(intent));

        public void StartForegroundService(Intent intent) => ActivityThread.Post(() => ActivityThread.StartService(intent));

        public void StopService(Intent intent) => ActivityThread.Post(() => ActivityThread.StopService(intent.Component));

        /// <summary>Hands the intent to each receiver whose [IntentFilter] names its action.</summary>
        public void SendBroadcast(Intent intent) => ActivityThread.Post(() => ActivityThread.Deliver(intent));
    }

    public class Intent
    {
        internal readonly Type Component;

        public Intent(string action) { Action = action; }

        public Intent(Context context, Type type) { Component = type; }

        public string Action { get; set; }

        public Bundle Extras { get; } = new Bundle();

        public Intent PutExtra(string name, int value) => Put(name, value);

        public Intent PutExtra(string name, Java.Lang.Object value) => Put(name, value);

        public bool HasExtra(string name) => Extras.Values.ContainsKey(name);

        public int GetIntExtra(string name, int defaultValue) => Extras.Values.TryGetValue(name, out var value) ? (int)value : defaultValue;

        Intent Put(string name, object value)
        {
            Extras.Values[name] = value;
            return this;
        }
    }

    public abstract class BroadcastReceiver
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public enum IntentFilterPriority
    {
        HighPriority = 1000
    }
}
