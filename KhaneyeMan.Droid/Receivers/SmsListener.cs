/*
 * Receives incoming SMS broadcasts, joins the body text of every part into one string and raises
 * GlobalEvents.OnSMSReceived_Event with the sender and text. On Kitkat and later the framework
 * helper decodes the messages; older versions decode the raw "pdus" extra one by one. Any
 * exception thrown while decoding or raising is swallowed, so no event fires then.
 */
using Android.App;
using Android.Content;
using Android.OS;
using KhaneyeMan.Events;
using Xamarin.Essentials;
using Java.Lang;
using Android.Telephony;
using Android.Provider;
using Android;
using SmsMessage = Android.Telephony.SmsMessage;

namespace KhaneyeMan.Droid.Receivers
{
    /// <summary>
    /// Only senders holding BROADCAST_SMS can deliver to this receiver, and high priority orders it
    /// ahead of lower-priority receivers.
    /// </summary>
    [BroadcastReceiver(Permission = "android.permission.BROADCAST_SMS"), IntentFilter(new[] { "android.provider.Telephony.SMS_RECEIVED" }, Priority = (int)IntentFilterPriority.HighPriority)]
    public class SmsListener : BroadcastReceiver
    {

        // Keeps whatever value was last assigned, so an intent with no messages reports the empty
        // string or an earlier sender.
        protected string address = "";
        protected string message;
        public override void OnReceive(Context context, Intent intent)
        {
            if (intent.Action.Equals("android.provider.Telephony.SMS_RECEIVED"))
            {
                var bundle = intent.Extras;

                if (bundle is not null)
                {
                    try
                    {
                        if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
                        {
                            var msgs = Telephony.Sms.Intents.GetMessagesFromIntent(intent);
                            var build = new StringBuilder();
                            foreach (var item in msgs)
                            {
                                build.Append(item.DisplayMessageBody);
                                // Each part overwrites the address, so the last part's sender is
                                // the one reported.
                                address = item.OriginatingAddress;
                            }

                            message = build.ToString();
                            GlobalEvents.OnSMSReceived_Event(this, new SMSEventArgs() { PhoneNumber = address, Message = message });


                        }else
                        {
                            // If the "pdus" extra is absent, reading Length throws, and the catch
                            // below ends the call without an event.
                            var pdus = (Java.Lang.Object[])bundle.Get("pdus");
                            var msg = new SmsMessage[pdus.Length];
                            for (var i = 0; i < pdus.Length; i++)
                            {
                                msg[i] = SmsMessage.CreateFromPdu((byte[])pdus[i]);
                            }
                            var build = new StringBuilder();
                            // With zero PDUs the body stays empty, yet the event below still
                            // fires.
                            if (msg.Length > 0)
                            {
                                foreach (var item in msg)
                                {
                                    build.Append(item.DisplayMessageBody);
                                    address = item.OriginatingAddress;
                                }
                            }
                            

                            message = build.ToString();
                            
                            GlobalEvents.OnSMSReceived_Event(this, new SMSEventArgs() { PhoneNumber = address, Message = message });

                        }

                    }
                    catch (System.Exception)
                    {
                        
                    }
                }
            }

        }
    }
}
