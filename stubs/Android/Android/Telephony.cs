// Stand-in for Android's SMS support. The phone has no modem here: an SMS that arrives is a
// broadcast of "android.provider.Telephony.SMS_RECEIVED" whose "pdus" extra is an array of PDUs,
// and this stand-in's PDU is simply the UTF-8 bytes of "<sender number>\n<message text>".
// A sent SMS is printed as "SMS to <number>: <text>".
using System;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;

namespace Android.Telephony
{
    public class SmsMessage
    {
        public string OriginatingAddress { get; private set; }

        public string DisplayMessageBody { get; private set; }

        public static SmsMessage CreateFromPdu(byte[] pdu)
        {
            var parts = Encoding.UTF8.GetString(pdu).Split('\n', 2);
            return new SmsMessage { OriginatingAddress = parts[0], DisplayMessageBody = parts[1] };
        }

        /// <summary>The phone's part: an SMS from the network reaches the app's receivers.</summary>
        public static void Receive(string sender, string text)
        {
            var pdus = new Java.Lang.Object[] { Encoding.UTF8.GetBytes(sender + "\n" + text) };
            Application.Context.SendBroadcast(new Intent(Provider.Telephony.Sms.Intents.SmsReceivedAction).PutExtra("pdus", pdus));
        }
    }

    public class SmsManager
    {
        public static SmsManager Default { get; } = new SmsManager();

        public void SendTextMessage(string destinationAddress, string scAddress, string text, PendingIntent sentIntent, PendingIntent deliveryIntent)
        {
            if (string.IsNullOrEmpty(destinationAddress))
                throw new ArgumentException("Invalid destinationAddress");
            if (string.IsNullOrEmpty(text))
                throw new ArgumentException("Invalid message body");
            Console.WriteLine("SMS to " + destinationAddress + ": " + text);
        }
    }
}

namespace Android.Provider
{
    public static class Telephony
    {
        public static class Sms
        {
            public static class Intents
            {
                public const string SmsReceivedAction = "android.provider.Telephony.SMS_RECEIVED";

                public static Android.Telephony.SmsMessage[] GetMessagesFromIntent(Intent intent) =>
                    ((Java.Lang.Object[])intent.Extras.Get("pdus")).Select(pdu => Android.Telephony.SmsMessage.CreateFromPdu((byte[])pdu)).ToArray();
            }
        }
    }
}
