/*
 * Sends a text message through Android's default SmsManager, with no sent or delivery callbacks.
 */
using Android.Telephony;
using KhaneyeMan.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(KhaneyeMan.Droid.Services.SendSms))]
namespace KhaneyeMan.Droid.Services
{
    public class SendSms : ISendSms
    {
        public void Send(string number, string text)
        {
            SmsManager.Default.SendTextMessage(number, null, text, null, null);
        }
    }
}
