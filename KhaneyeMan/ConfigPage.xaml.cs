/*
 * Loads the stored call number, UID, MQTT address and password into the page's entries, and lets
 * the button run only while the call number is well formed. A click sends a fixed SMS to that
 * number and disables the button. It then counts seconds on the button through Timer1_Event and
 * the shared static MainPage.SmsWait, stops the foreground service, and saves the number to app
 * properties and MainPage.strCallNumber. If any of that throws, it asks for SMS permission and
 * saves nothing.
 */
using KhaneyeMan.Interfaces;
using KhaneyeMan.Services;
using KhaneyeMan.Utils;
using System;
using System.Text.RegularExpressions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KhaneyeMan
{
   [XamlCompilation(XamlCompilationOptions.Compile)]
   public partial class ConfigPage : ContentPage
    {
        // Numbers the countdowns, so that a later click stops the one an earlier click started.
        int countdowns;

        public ConfigPage()
        {
            InitializeComponent();
            // All four keys must already be in Application.Current.Properties, because the
            // dictionary indexer throws if one is absent.
            tbCallNumber.Text = Application.Current.Properties["strCallNumber"].ToString();
            tbUid.Text = Application.Current.Properties["strUid"].ToString();
            tbIp.Text = Application.Current.Properties["strMqttAddress"].ToString();
            tbPass.Text = Application.Current.Properties["strMqttPass"].ToString();
           
            // The same check runs in tbCallNumber_TextChanged, so the button stays in step with
            // every edit.
            if(IsPhoneNumber(tbCallNumber.Text))
                btSaveAndConfige.IsEnabled = true;
            else
                btSaveAndConfige.IsEnabled = false;
        }
        private async void btSaveAndConfige_Clicked(object sender, EventArgs e)
        {
            try
            {
                DependencyService.Get<ISendSms>().Send(tbCallNumber.Text, "کد=۹");
                // Resetting SmsWait here restarts the count; an earlier timer of this page stops
                // at its next tick.
                MainPage.SmsWait = 0;
                btSaveAndConfige.IsEnabled = false;
                // The timer ticks once a second on the UI thread; Timer1_Event returning false
                // stops it, and so does a later click, so each click starts a fresh 20-tick
                // countdown.
                int countdown = ++countdowns;
                Device.StartTimer(TimeSpan.FromMilliseconds(1000), () => countdown == countdowns && Timer1_Event());



                DependencyService.Resolve<IForegroundService>().StopMyForegroundService();
            }
            catch(Exception )
            {
                // An exception from sending, starting the timer or stopping the service all land
                // here, and returning skips the save below.
                await PermissionUtils.CheckPermissions<Permissions.Sms>();
                return; 
            }

            Application.Current.Properties["strCallNumber"] = tbCallNumber.Text;
            MainPage.strCallNumber = tbCallNumber.Text;

            Application.Current.SavePropertiesAsync();

        }
        /// <summary>
        /// SmsWait climbs 1 to 20 over twenty ticks, each showing the count. The 21st tick finds
        /// 20, zeroes it, re-enables the button and returns false to end the timer.
        /// </summary>
        private bool Timer1_Event()
        {
            if (MainPage.SmsWait < 20)
            {
                MainPage.SmsWait++;
                btSaveAndConfige.Text ="منتظر دریافت پیامک تنظیمات\n" + MainPage.SmsWait.ToString()+" ثانیه";
                return true;
            }
            else
            {
                MainPage.SmsWait = 0;
                btSaveAndConfige.IsEnabled = true;
                btSaveAndConfige.Text = "درخواست مجدد تنظیمات";
                return false;
            }




        }

        public static bool IsPhoneNumber(string number)
        {
            // Needs a plus and exactly 12 digits, so "+123456789012" passes and "123456789012"
            // fails. A null argument makes Regex.Match throw.
            return Regex.Match(number, @"^(\+[0-9]{12})$").Success;
        }
        public static bool IsUidVelrono(string number)
        {
            return Regex.Match(number, @"^([0-9]{8})$").Success;
        }
        public static bool IsIp(string value)
        {
            return System.Text.RegularExpressions.Regex.IsMatch(value, @"^((25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$");
        }

        private void tbCallNumber_TextChanged(object sender, TextChangedEventArgs e)
        {

            if (IsPhoneNumber(tbCallNumber.Text))
                btSaveAndConfige.IsEnabled = true;
            else
                btSaveAndConfige.IsEnabled = false;


        }

        private void tbUid_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void tbIp_TextChanged(object sender, TextChangedEventArgs e)
        {
            IsIp(tbIp.Text);
        }

        private void tbPass_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
    }
}
