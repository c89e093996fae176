/*
 * Static events that link parts of the app. Each _Event method raises its event only when it has
 * subscribers, so raising it with none does nothing. Handlers run on the raising thread.
 */
using System;

namespace KhaneyeMan.Events
{
    public static class GlobalEvents
    {
        public static event EventHandler<SMSEventArgs> OnSMSReceived;
        public static event EventHandler<SMSEventArgs> OnDataReceivedProcessed;
        public static event EventHandler OnMqttStatChanged;
        public static event EventHandler OnImageReceived;

        public static void OnSMSReceived_Event(object sender, SMSEventArgs e)
        {
            OnSMSReceived?.Invoke(sender, e);
        }

        public static void OnDataReceivedProcessed_Event()
        {
            // Handlers get null for both the sender and the arguments here, unlike the other
            // events.
            OnDataReceivedProcessed?.Invoke(null, null);
        }

        public static void OnMqttStatChanged_Event()
        {
            OnMqttStatChanged?.Invoke(null, EventArgs.Empty);
        }

        public static void OnImageReceived_Event()
        {
            OnImageReceived?.Invoke(null, EventArgs.Empty);
        }
    }
}
